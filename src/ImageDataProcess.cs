/*
 * Declares P/Invoke bindings into three native DLLs plus one managed wrapper around the encoder
 * call. All the work happens in native code, and these declarations fix only the signatures and
 * how arguments are marshaled.
 */
using System;
using System.Runtime.InteropServices;

namespace AirScreenPCClient
{
    class ImageDataProcess
    {
        /// <summary>
        /// CharSet.Unicode marshals the strings as UTF-16. SetLastError lets callers read the
        /// native error code through Marshal.GetLastWin32Error right after the call.
        /// </summary>
        [DllImport("PQAM.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = false)]
        public static extern int Muxing_WriteHeader(bool remote, string directory, string remoteName, string userName, string password, string fileName,
            int width, int height, int rate);

        [DllImport("PQAM.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = false)]
        public static extern int Muxing_WriteFrame(byte[] data, int size, int timeInterval);

        [DllImport("PQAM.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = false)]
        public static extern int Muxing_WriteTrailer();

        [DllImport("PQVirutalDigitizerDll.dll")]
        public static extern int fnInitPQVirutalDigitizerDll();    //初始化的API
        [DllImport("PQVirutalDigitizerDll.dll")]
        public static extern int fnClosePQVirutalDigitizerDll();   //退出的API

        [DllImport("PQVirutalDigitizerDll.dll")]
        public static extern int fnAction(byte[] touchBuffer);     // 向驱动发送数据

        [DllImport("PQVirutalDigitizerDll.dll")]
        public static extern int fnActionWindowFormat(int tpsCount, byte[] touchBuffer);     // 向驱动发送数据


        #region QuickSync
        /// <summary>
        /// EntryPoint binds each managed name to an exported symbol. Renaming the C# method keeps
        /// the same native function, while changing EntryPoint binds a different one.
        /// </summary>
        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry0")]
        public static extern int InitQuickSync(int width, int height, int fps, int bitratekb, int encodetype);

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry1")]
        public static extern void DeinitQuickSync();

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry2")]
        public static extern void UpdateTargetBitrate(int bitrate);

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry3")]
        public static extern void UpdateAvgFPS(int fps);

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry4")]
        public static extern int EncodeH264FrameQuickSync(
            byte[] rawBuffer,
            byte[] outputBuffer,
            double imageDifference,
            double avgImageDifference,
            int forceIType);   

        /// <summary>
        /// byte[] arguments are pinned and passed as pointers, so the converter writes straight
        /// into nv12Data. The caller must size that array; H264Encoder uses height*stride/2.
        /// </summary>
        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry5")]
        public static extern int ConvertBGRtoYUV420(byte[] rgbData, int imgWidth, int ImgHeight, byte[] nv12Data, int stride);

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry5A")]
        public static extern int ConvertBGRAtoYUV420(byte[] rgbData, int imgWidth, int ImgHeight, byte[] nv12Data, int stride);


        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry6")]
        public static extern int CompareFrame(byte[] currentFrameData, byte[] lastFrameData, int dataLength);  //compare two frames

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "PQEntry7")]
        public static extern void RGBAtoRGB(byte[] rgba, byte[] rgb, int width, int height, int RGBA_stride, int RGB_stride);

        [DllImport("PQAirScreenxvt.dll", EntryPoint = "GetImageFingerPrint")]
        public static extern long GetImageFingerPrint(byte[] data, int dataLength);

        #endregion

        /// <summary>
        /// Passes the buffer directly to the native encoder and returns its result unchanged. Any
        /// managed exception, such as a DLL or entry point that can't be loaded, is shown through
        /// InfoTip and becomes -1.
        /// </summary>
        public static int ConvertARGBBufferToH264Buffer(byte[] rawBuffer, byte[] outputBuffer, double imageDifference,double avgImageDifference, int forceIType)
        {
            try
            {
                return ImageDataProcess.EncodeH264FrameQuickSync(rawBuffer, outputBuffer, imageDifference, avgImageDifference, forceIType);
            }
            catch (Exception e)
            {
                InfoTip.Show(e.Message);
            }
            return -1;
        }
    }
}
