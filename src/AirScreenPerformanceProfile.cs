using System.Diagnostics;

namespace AirScreenPCClient
{
    /// <summary>
    /// Counts capture times and H.264 frame sizes, and logs a summary to GSet.aDC about once a
    /// second.
    /// </summary>
    class AirScreenPerformanceProfile
    {
        private Stopwatch period = Stopwatch.StartNew();
        private int captureCount = 0;
        private long captureTotalMs = 0;
        private string captureSource = "";
        private int h264Count = 0;
        private long h264TotalBytes = 0;

        public void CaptureFrameDone(int ms, string source)
        {
            lock (this)
            {
                captureCount++;
                captureTotalMs += ms;
                captureSource = source;
                LogIfDue();
            }
        }

        public void OneH264FrameDone(int size)
        {
            lock (this)
            {
                h264Count++;
                h264TotalBytes += size;
                LogIfDue();
            }
        }

        private void LogIfDue()
        {
            if (period.ElapsedMilliseconds < 1000)
            {
                return;
            }
            GSet.aDC.LogData("Performance", captureSource + " " + captureCount + " captures, avg "
                + (captureCount == 0 ? 0 : captureTotalMs / captureCount) + " ms; H.264 "
                + h264Count + " frames, " + h264TotalBytes / 1024 + " KB");
            captureCount = 0;
            captureTotalMs = 0;
            h264Count = 0;
            h264TotalBytes = 0;
            period.Restart();
        }
    }
}
