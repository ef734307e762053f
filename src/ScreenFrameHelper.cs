/*
 * Runs the sending side of screen sharing. One thread pulls frames from the active capturer, thins
 * out unchanged ones, and sends each to the server as H.264 in full-screen mode or as a downscaled
 * JPEG otherwise. When recording is on at construction, encoded frames are also copied into a
 * bounded queue. A second thread drains that queue into a muxed file through ImageDataProcess. The
 * two threads share only screenFrameQueue, guarded by its own monitor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using WindowsInput;

namespace AirScreenPCClient
{
    class ScreenFrameHelper
    {
        private enum RecordStatus
        {
            Idle,           // Record模式关闭
            Recording,      // 正在录制
            Failed,         // 录制失败
        }

        private Queue<ScreenFrame> screenFrameQueue;

        public ScreenFrameHelper()
        {
            screenFrameQueue = new Queue<ScreenFrame>();

            Thread frameThread = new Thread(ScreenFrameThread);
            frameThread.Name = "[AS] Encoding Frame";
            frameThread.Start();

            // The writer thread is started only here, so recording switched on after construction
            // has no thread to write the file.
            if (AirScreenGlobalParameters.xmlRecord == true)
            {
                Thread writeFileThread = new Thread(SaveRecordFileThreadProc);
                writeFileThread.Name = "Save Record File Thread";
                writeFileThread.Start();
            }
        }


        /// <summary>
        /// Frames a JPEG as an 8-byte header plus the payload: a fixed four-byte tag, then the
        /// total packet length including the header, both in BitConverter byte order. A 50,000-byte
        /// JPEG becomes a 50,008-byte packet. Anything over 1,024,000 bytes is dropped with a
        /// console message.
        /// </summary>
        private bool SendJPEGToAirScreenServer(byte[] byteBitmapBuffer, int dataLength)
        {
            if (dataLength > 1024000)
            {
                Console.WriteLine("The JPEG file is too bigger Size = " + dataLength / 1024 + "KB");
                return false;
            }
            else
            {
                byte[] sendBuffer = new byte[dataLength + 8];
                Array.Copy(BitConverter.GetBytes(0x03020100), 0, sendBuffer, 0, 4);
                Array.Copy(BitConverter.GetBytes(sendBuffer.Length), 0, sendBuffer, 4, 4);
                Array.Copy(byteBitmapBuffer, 0, sendBuffer, 8, dataLength);
                return AirScreenGlobalParameters.airScreenServerAction.SendDataToServer(sendBuffer);

            }
        }

        /// <summary>
        /// Uses the same 8-byte header with a different tag and no payload, so the length field is
        /// 8.
        /// </summary>
        private void SendHeartBeat()
        {
            byte[] sendBuffer = new byte[8];
            Array.Copy(BitConverter.GetBytes(0x60000005), 0, sendBuffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(sendBuffer.Length), 0, sendBuffer, 4, 4);
            AirScreenGlobalParameters.airScreenServerAction.SendDataToServer(sendBuffer);
        }


        /// <summary>
        /// Uses a 16-byte header of tag, total length, width and height, followed by the encoded
        /// bytes. Sizes outside 1 to 1,024,000 are rejected. If the first four payload bytes differ
        /// from the expected value, a message box is shown and the packet is still sent.
        /// </summary>
        private bool SendH264ToAirScreenServer(byte[] h264RawBuffer, int total_length, int width, int height)
        {
            if ((total_length > 1024000) || (total_length <= 0))
            {
                return false;
            }
            else
            {

                if (BitConverter.ToInt32(h264RawBuffer, 0) != 0x01000000)
                {
                    MessageBox.Show("Segment Error of H.264 Frame");
                }
                byte[] sendBuffer = new byte[total_length + 16];
                Array.Copy(BitConverter.GetBytes(0x50510002), 0, sendBuffer, 0, 4);
                Array.Copy(BitConverter.GetBytes(sendBuffer.Length), 0, sendBuffer, 4, 4);
                Array.Copy(BitConverter.GetBytes(width), 0, sendBuffer, 8, 4);
                Array.Copy(BitConverter.GetBytes(height), 0, sendBuffer, 12, 4);
                Array.Copy(h264RawBuffer, 0, sendBuffer, 16, total_length);
                AirScreenGlobalParameters.airScreenServerAction.SendDataToServer(sendBuffer);

                return true;
            }
        }

        /// <summary>
        /// Copies raw 24-bit pixel bytes into a new bitmap and saves it under a file name numbered
        /// by imgCnt, which counts up with each save.
        /// </summary>
        void SaveByteToImageFile(byte[] imageData, int width, int height)
        {
            Bitmap dstBmp = new Bitmap(width, height);
            Rectangle rect = new Rectangle(0, 0, width, height);
            System.Drawing.Imaging.BitmapData dstData = dstBmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);//将位图BYTE准备写入
            IntPtr dstPtr = dstData.Scan0;//位图BYTE地址
            Marshal.Copy(imageData, 0, dstPtr, imageData.Length);//写入位图BYTE数据  

            dstBmp.UnlockBits(dstData);//解锁位图  
            dstBmp.Save("capture " + imgCnt + ".jpg");
            imgCnt++;
        }

        int imgCnt = 0;
        /// <summary>
        /// Each pass takes at most one frame, waiting as long as the capturer allows. While the
        /// server is disconnected, it polls once a second and sets forceNewIType, so the first
        /// encode after reconnecting is requested with that flag.
        /// </summary>
        public void ScreenFrameThread()
        {
            // Reused as the capture buffer. GetOneFrame replaces it whenever the frame size
            // changes.
            byte[] data = new byte[1];
            int packetCnt = 0;
            int stayIntraFrameTime = 20;
            long preFingerPrint = -1;
            int heartBeatCnt = 0;
            while (true)
            {
                if (AirScreenGlobalParameters.airScreenServerAction.IsConnected() == false)
                {
                    AirScreenGlobalParameters.forceNewIType = true;
                    Thread.Sleep(1000);
                    continue;
                }
                bool imageUpdate = false;

                int width;
                int height;
                int stride;
                int bitsPerPixel;
                int frameIndex;

                // Frames come from the UAC capturer while the UAC desktop is active, and from the
                // configured capturer otherwise.
                if (AirScreenGlobalParameters.captureUACDeskop.IsUACDesktop() == true)
                {
                    imageUpdate = AirScreenGlobalParameters.captureUACDeskop.GetOneFrame(out width, out height, ref data, out stride, out bitsPerPixel, out frameIndex);

                }
                else
                {
                    imageUpdate = AirScreenGlobalParameters.captureScreen.GetOneFrame(out width, out height, ref data, out stride, out bitsPerPixel, out frameIndex);

                }

                // A capturer that has not stored a frame yet reports width 0. A timed-out wait
                // reports -1 instead and reaches the heartbeat branch.
                if (width == 0 || height == 0)
                {
                    continue;
                }
                if (imageUpdate == false)
                {
                    // A heartbeat goes out on every fifth failed wait. With the capture classes'
                    // 300 ms waits, that is about one every 1.5 s.
                    ++heartBeatCnt;
                    if (heartBeatCnt % 5 == 0)
                    {
                        SendHeartBeat();
                    }
                    continue;
                }

                //不扫描全部的像素 单扫描1/4的像素

                long packetFingerPrint = ImageDataProcess.GetImageFingerPrint(data, data.Length / 4);

                // Identical fingerprints count stayIntraFrameTime down from 20. The first 20
                // repeats (values 19 down to 0) are still sent. After that only values divisible
                // by 5 (-5, -10, ...) pass, so a still screen sends one frame in five. A changed
                // fingerprint resets the count.
                if (packetFingerPrint == preFingerPrint)
                {
                    stayIntraFrameTime--;
                    if (stayIntraFrameTime < 0)
                    {
                        if (stayIntraFrameTime % 5 != 0)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    //刷新图片打开很多倍数
                    preFingerPrint = packetFingerPrint;
                    stayIntraFrameTime = 20;
                }
                // Read once, so the encode and send decisions below agree even if the global
                // changes during the pass.
                bool fullScreenMode = AirScreenGlobalParameters.fullScreenMode;
                if (AirScreenGlobalParameters.xmlRecord == true || fullScreenMode == true)
                {

                    // Recording always uses mode 0, and only full-screen without recording maps
                    // xmlRecordEncodeMode "Intra" to mode 1. In record mode without full-screen,
                    // the frame is encoded for the file while the server receives a JPEG.
                    int encoderMode = 0;
                    if (AirScreenGlobalParameters.xmlRecord == true)
                    {
                        encoderMode = 0;
                    }
                    else
                    {
                        encoderMode = (AirScreenGlobalParameters.xmlRecordEncodeMode == "Intra") ? 1 : 0;
                    }

       
                    AirScreenGlobalParameters.h264Encoder.GetOneH264Frame(width, height, data, stride, bitsPerPixel, AirScreenGlobalParameters.forceNewIType, false, encoderMode);
                    // Cleared after one use, so only one frame is requested with the flag.
                    AirScreenGlobalParameters.forceNewIType = false;
                }
                if (fullScreenMode == true)
                {
                    SendH264ToAirScreenServer(AirScreenGlobalParameters.h264Encoder.rawH264Buffer, AirScreenGlobalParameters.h264Encoder.h264DataSize, width, height);
                    // Every 20th packet (0, 20, 40, ...) is reported to fLC.
                    if (packetCnt % 20 == 0)
                    {
                        GSet.fLC.PushOneFrame(packetCnt);
                    }
                    GSet.aPP.OneH264FrameDone(AirScreenGlobalParameters.h264Encoder.h264DataSize);
                    packetCnt++;
                }
                else
                {
                    //如果不是H264编码模式 通过WPF取得一帧图像
                    byte[] JpegData = CaptureScreenHelper.GetJpegStreamFromData(width, height, data, stride, bitsPerPixel, true);
                    GSet.aDC.LogData("ScreenFrameThread", "JpegData.Length = " + JpegData.Length);

                    // The JPEG is encoded at one fifth of each side by GetJpegStreamFromData.
                    SendJPEGToAirScreenServer(JpegData, JpegData.Length);
                }

                if (AirScreenGlobalParameters.xmlRecord == true)
                {
                    //把帧数据加入队列后有一个特点，一、无论是否有链接客户端，都需要缓存帧，因为客户端会随时来，加入队列的要求就不大对劲，当然这里也可以进一步优化
                    //还要考虑到断开后重连的机制。

                    if (AirScreenGlobalParameters.h264Encoder.h264DataSize > 0)
                    {
                        // ScreenFrame takes its own copy, so the queued frame does not share the
                        // encoder's buffer.
                        ScreenFrame frame = new ScreenFrame(AirScreenGlobalParameters.h264Encoder.rawH264Buffer, AirScreenGlobalParameters.h264Encoder.h264DataSize, width, height);
                        lock (screenFrameQueue)
                        {
                            //写文件会有延时，如果超出100个，表示前面的录屏文件写失败了，删除部分帧数据，保留最新的帧数据
                            if (screenFrameQueue.Count >= 100)
                            {
                                // When 100 frames are already waiting, the oldest is discarded, so
                                // the queue keeps at most 100 frames and always the newest.
                                screenFrameQueue.Dequeue();
                            }
                            screenFrameQueue.Enqueue(frame);
                            System.Threading.Monitor.Pulse(screenFrameQueue);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// A state machine local to this thread. Idle opens a file, Recording writes queued frames,
        /// and a disconnect closes the file and returns to Idle, so a reconnect starts a fresh,
        /// newly timestamped file. Once Failed is set it is never left, so nothing more is recorded
        /// after an open or write failure.
        /// </summary>
        private void SaveRecordFileThreadProc()
        {
            Stopwatch stopWatch = new Stopwatch();
            RecordStatus recordStatus = RecordStatus.Idle;
            ScreenFrame frame = null;

            while (true)
            {
                if (AirScreenGlobalParameters.airScreenServerAction.IsConnected() == true)
                {
                    //用户设置了录屏，且录屏文件没有在使用
                    if (AirScreenGlobalParameters.xmlRecord == true)
                    {
                        //初次进入需要打开录屏文件
                        if (recordStatus == RecordStatus.Idle)
                        {
                            string reportFileName = AirScreenGlobalParameters.xmlRecordFileName + " by " + DateTime.Now.ToString(" MM-dd-yyyy HH-mm-ss") + "." + AirScreenGlobalParameters.xmlRecordFileType;
                            // The header call receives the fixed values 1920, 1080 and 20 whatever
                            // the captured frame size, and a return of 0 counts as success.
                            int ret = ImageDataProcess.Muxing_WriteHeader(AirScreenGlobalParameters.xmlRecordRemote,
                                                            AirScreenGlobalParameters.xmlRecordLocation,
                                                            AirScreenGlobalParameters.xmlRecordRemoteName, AirScreenGlobalParameters.xmlRecordRemoteUser, AirScreenGlobalParameters.xmlRecordRemotePassword,
                                                            reportFileName, 1920, 1080, 20);


                            if (ret == 0)
                            {
                                stopWatch.Restart();
                                recordStatus = RecordStatus.Recording;
                            }
                            else
                            {
                                stopWatch.Stop();
                                recordStatus = RecordStatus.Failed;
                                MessageBox.Show("Open " + AirScreenGlobalParameters.xmlRecordRemoteName + " Failed");
                            }
                        }

                        //进入此分支 录制 Record模式已经打开
                        if (recordStatus == RecordStatus.Recording)
                        {
                            //获取一帧 循环获取 如果 获取的帧和上一帧的尺寸变了，就当前帧和后面的帧为一部分，立即生成一个文件，用新的帧尺寸生成另外一个文件，以此类推
                            //需要注意的是在跨文件的情况下，载入到数据的时间戳需要重置一下，开启下一个文件的时候从0开始算后续帧的DTS PTS 这样就能解决视频文件过大的情况
                            frame = null;
                            lock (this.screenFrameQueue)
                            {
                                if (screenFrameQueue.Count != 0)
                                {
                                    frame = screenFrameQueue.Dequeue();
                                }
                                else
                                {
                                    // Waits up to 1 s for the encoder's Pulse. The frame is then
                                    // taken on the next pass.
                                    System.Threading.Monitor.Wait(this.screenFrameQueue, 1000);
                                }
                            }
                            if (frame != null)
                            {
                                // Each frame's duration is the time since the previous write, or
                                // since the header for the first frame. For example, frames 48 ms
                                // apart are written with a duration of 48.
                                int duration = (int)stopWatch.ElapsedMilliseconds;
                                stopWatch.Restart();

                                if (ImageDataProcess.Muxing_WriteFrame(frame.Data, frame.Length, duration) != 0)
                                {
                                    // The file keeps the frames written so far and is closed.
                                    ImageDataProcess.Muxing_WriteTrailer();
                                    recordStatus = RecordStatus.Failed;
                                    string reportFileName = AirScreenGlobalParameters.xmlRecordFileName + "." + AirScreenGlobalParameters.xmlRecordFileType;
                                    MessageBox.Show("Write " + reportFileName + " Failed");
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (recordStatus == RecordStatus.Recording)
                    {

                        // Writes the trailer to close the file at the last written frame.
                        ImageDataProcess.Muxing_WriteTrailer();
                        recordStatus = RecordStatus.Idle;
                        stopWatch.Stop();
                    }
                    Thread.Sleep(1000);
                }


            }
        }

    }

    /// <summary>
    /// Owns a copy of the first length bytes of an encoded frame. The writer thread reads Data and
    /// Length.
    /// </summary>
    class ScreenFrame
    {
        public ScreenFrame(byte[] data, int length, int width, int height)
        {
            Length = length;
            Data = new byte[Length];
            Width = width;
            Height = height;
            Array.Copy(data, 0, Data, 0, Length);
        }

        public byte[] Data;
        public int Width;
        public int Height;
        public int Length;
    }
}
