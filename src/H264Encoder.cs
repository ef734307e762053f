/*
 * Encodes one 24-bit BGR frame to H.264. It converts the pixels into a YUV 4:2:0 buffer and hands
 * that buffer to the native encoder, whose output lands in rawH264Buffer. The output size goes in
 * h264DataSize, or -1 when the call failed. Frames of any other bit depth leave both untouched.
 */
namespace AirScreenPCClient
{
    internal class H264Encoder
    {
        byte[] rawNV12Buffer = new byte[1];
        public byte[] rawH264Buffer = new byte[1024 * 1024 * 2];

        private int width = 0;
        private int height = 0;
        
        public int h264DataSize = 0;

        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

        public void GetOneH264Frame(int frameWidth, int frameHeight, byte[] data, int stride, int bitsPerPixel, bool forceNew, bool requireIType, int refrType)
        {
            int forceIType = 0;

            // A new size or forceNew restarts the native encoder with the new dimensions and sets
            // forceIType for this frame.
            if (frameWidth != width || frameHeight != height
                || forceNew)
            {
                width = frameWidth;
                height = frameHeight;

                ImageDataProcess.InitQuickSync(width, height, AirScreenGlobalParameters.fpsFullScreenMode,
                    AirScreenGlobalParameters.xmlMaxBitrateKB, AirScreenGlobalParameters.quickSyncMode);

                forceIType = 1;
            }


            if (requireIType)
            {
                forceIType = 1;
            }


            

            if (bitsPerPixel == 24)
            {
                // Sized height*stride/2. With stride 3×width, 1920×1080 gives 1080×5760/2 =
                // 3110400 = 1920×1080×1.5 bytes. The initial length of 1 means the first frame
                // allocates.
                if (rawNV12Buffer.Length  != height * stride / 2)
                {
                    rawNV12Buffer = new byte[height * stride / 2];
                }

                
                sw.Restart();

                ImageDataProcess.ConvertBGRtoYUV420(data, width, height, rawNV12Buffer, stride);
                sw.Stop();

                sw.Restart();
                h264DataSize = ImageDataProcess.ConvertARGBBufferToH264Buffer(rawNV12Buffer, rawH264Buffer, 0.9, 0.9, forceIType);
                sw.Stop();

            }


        }


    }
}
