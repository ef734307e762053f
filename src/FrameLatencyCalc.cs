using System.Collections.Generic;
using System.Diagnostics;

namespace AirScreenPCClient
{
    /// <summary>
    /// Times frames from sending to the receiver's report that it decoded them, and logs the
    /// latency to GSet.aDC.
    /// </summary>
    class FrameLatencyCalc
    {
        private Stopwatch clock = Stopwatch.StartNew();
        private Dictionary<int, long> sentTimes = new Dictionary<int, long>();

        public void PushOneFrame(int frameNumber)
        {
            lock (sentTimes)
            {
                sentTimes[frameNumber] = clock.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Frames that were not pushed are ignored.
        /// </summary>
        public void GetLatencyOfFrame(int frameNumber)
        {
            long sentTime;
            lock (sentTimes)
            {
                if (!sentTimes.TryGetValue(frameNumber, out sentTime))
                {
                    return;
                }
                sentTimes.Remove(frameNumber);
            }
            GSet.aDC.LogData("Latency", "frame " + frameNumber + ": " + (clock.ElapsedMilliseconds - sentTime) + " ms");
        }
    }
}
