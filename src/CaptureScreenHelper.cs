/*
 * Grabs desktop images on a background thread and hands them, one at a time, to a consumer, and
 * can turn such a buffer into JPEG bytes. Two capturers share the CaptureScreen fields. The GDI
 * one drives a native DLL, and the DXGI one uses desktop duplication through SharpDX. Under
 * lock(this), each capture thread sets frameIndex to 0 and pulses, normally after storing new
 * data, width, height and stride. GetOneFrame waits on the same monitor, copies the pixels out as
 * 24-bit rows and sets frameIndex back to -1. Start must run before GetOneFrame can return a
 * frame.
 */
using System;
using System.Linq;
using System.Windows.Media;
using SharpDX.DXGI;

namespace AirScreenPCClient
{
    class CaptureScreenHelper
    {
        /// <summary>
        /// Shared across calls and rebuilt only when it is missing, owned by another dispatcher, or
        /// of a different size. WPF objects can only be used from the thread whose dispatcher
        /// created them, so a call from a new thread gets its own bitmap.
        /// </summary>
        private static System.Windows.Media.Imaging.WriteableBitmap wb;

        /// <summary>
        /// Writes raw Bgr24 rows into the cached bitmap and returns a JPEG at quality 50. stride is
        /// the byte length of one source row, and screenData must hold stride × height bytes. With
        /// scaleDown each side is multiplied by 0.2, so a 1920×1080 frame is encoded as 384×216.
        /// </summary>
        public static byte[] GetJpegStreamFromData(int width, int height, byte[] screenData, Int32 stride, Int32 bitsPerPixel, bool scaleDown)
        {


            try
            {
                if (wb == null || wb.Dispatcher != System.Windows.Threading.Dispatcher.CurrentDispatcher ||
                                wb.PixelWidth != width || wb.PixelHeight != height)
                {
                    wb = new System.Windows.Media.Imaging.WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
                }
                wb.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), screenData, stride, 0);

            }
            catch (System.Exception e)
            {
            }

            System.Windows.Media.Imaging.JpegBitmapEncoder encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();

            encoder.QualityLevel = 50;
            System.Windows.Media.Imaging.BitmapSource bitmapScaled = null;
            if (scaleDown == true)
            {
                // The scaled source still reads from wb, so wb must keep this frame's pixels until
                // Save below has run.
                bitmapScaled = new System.Windows.Media.Imaging.TransformedBitmap(wb, new ScaleTransform(0.2, 0.2));
            }
            else
            {
                bitmapScaled = wb;
            }

            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapScaled));

            using (System.IO.MemoryStream fileStream = new System.IO.MemoryStream())
            {
                encoder.Save(fileStream);
                // ToArray copies the encoded bytes out before the stream is disposed.
                return fileStream.ToArray();
            }
        }
    }
    /// <summary>
    /// A shared slot between one capture thread and its consumer: frameIndex -1 means no unread
    /// frame, and 0 means one is waiting. data starts as a one-byte array, so the length check in
    /// the first capture reallocates it to the real frame size.
    /// </summary>
    public abstract class CaptureScreen
    {
        protected byte[] data = new byte[1];
        protected int frameIndex = -1;

        protected int width;
        protected int height;
        protected int stride;
        protected int bitsPerPixel;

        /// <summary>
        /// screenData is passed by ref so an implementation can replace it with an array of the
        /// right length. Callers keep the returned array, and it is reused while the frame size
        /// holds.
        /// </summary>
        public abstract bool GetOneFrame(out int width, out int height, ref byte[] screenData, out int stride, out int bitsPerPixel, out int frameIndex);
        public abstract void Start();

    }
    public class GDICaptureScreen : CaptureScreen
    {
        System.Threading.Thread captureThread;
        /// <summary>
        /// Entry points of the native DLL as used below. CreateGDIResource sizes the native
        /// resources, and CaptureOneFrame grabs the area at sx, sy and returns the value used as
        /// the row stride. GetData copies the grabbed pixels into the managed array.
        /// </summary>
        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("GDICaptureDLL.dll")]
            public static extern void CreateGDIResource(int width, int height);

            [System.Runtime.InteropServices.DllImport("GDICaptureDLL.dll")]
            public static extern int CaptureOneFrame(int width, int height, int sx, int sy);

            [System.Runtime.InteropServices.DllImport("GDICaptureDLL.dll")]
            public static extern void GetData(byte[] data);

        }

        /// <summary>
        /// Blocks up to 300 ms when no unread frame exists. On timeout every out value is -1 and
        /// false is returned. Otherwise the native row layout is copied as is, with the stride
        /// CaptureOneFrame reported and bitsPerPixel given as 24. Resetting frameIndex to -1 means
        /// a frame is not handed out twice.
        /// </summary>
        public override bool GetOneFrame(out int width, out int height, ref byte[] screenData, out int stride, out int bitsPerPixel, out int frameIndex)
        {
            lock (this)
            {
                if (this.frameIndex == -1)
                {//没等到返回NO
                    if (!System.Threading.Monitor.Wait(this, 300))
                    {
                        width = -1;
                        height = -1;
                        frameIndex = -1;
                        bitsPerPixel = -1;
                        stride = -1;
                        return false;
                    }
                }
                width = this.width;
                height = this.height;
                frameIndex = this.frameIndex;
                bitsPerPixel = 24;
                stride = this.stride;
                // The caller's array is reused when its length already equals stride × height. For
                // example, a stride of 5760 and a height of 1080 need 6,220,800 bytes.
                if (screenData.Length != stride * height)
                {
                    screenData = new byte[stride * height];
                }
                System.Array.Copy(data, screenData, stride * height);
                this.frameIndex = -1;

            }

            return true;
        }

        /// <summary>
        /// The 1×1 bitmap and native resources are placeholders. The first GetNormalDesktopToBitmap
        /// sees a size mismatch and rebuilds both at the real screen size before capturing. The
        /// thread loops forever, so calling Start again starts a second thread on the same fields.
        /// </summary>
        public override void Start()
        {
            screenImg = new System.Drawing.Bitmap(1, 1);
            graphScreenImg = System.Drawing.Graphics.FromImage(screenImg);
            NativeMethods.CreateGDIResource(1, 1);
            captureThread = new System.Threading.Thread(ThreadProc);
            captureThread.Name = "[AS] Screen Capture Thread";
            captureThread.Start();

        }
        /// <summary>
        /// Its Size records the dimensions last passed to CreateGDIResource, so a change in screen
        /// size triggers a rebuild.
        /// </summary>
        System.Drawing.Bitmap screenImg = null;
        System.Drawing.Graphics graphScreenImg = null;

        /// <summary>
        /// Paces the captures. With no server or Android tool connected, it polls every second.
        /// Otherwise each pass aims at a period of 1000 / fpsFullScreenMode ms in full-screen or
        /// record mode, and 500 ms else. The sleep is the period minus the grab time, with a floor
        /// of 5 ms: at 20 fps (50 ms), a 12 ms grab sleeps 38 ms and a 60 ms grab sleeps 5 ms. A
        /// failed grab is retried without a sleep.
        /// </summary>
        void ThreadProc()
        {
            System.Diagnostics.Stopwatch swSpan = new System.Diagnostics.Stopwatch();
            long deltaTick;
            while (true)
            {
                if (AirScreenGlobalParameters.serverConnected == false && AirScreenGlobalParameters.androidToolConnected == false)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                //快照时间不能超过预期的周期时间，也就是1s的FPS次除，否则的话，插入一个等待时间。
                if (AirScreenGlobalParameters.fullScreenMode == true || AirScreenGlobalParameters.xmlRecord == true)
                {
                    deltaTick = (1000 / AirScreenGlobalParameters.fpsFullScreenMode);
                }
                else
                {
                    deltaTick = 500;
                }



                swSpan.Restart();
                if (GetNormalDesktopToBitmap())
                {
                    swSpan.Stop();
                    // Reports the grab time in milliseconds, tagged with the capture method.
                    GSet.aPP.CaptureFrameDone((int)swSpan.ElapsedMilliseconds, "GDI");
                    // 检测是否需要休眠等待
                    int wt = (int)Math.Max(5, deltaTick - swSpan.ElapsedMilliseconds);

                    System.Threading.Thread.Sleep(wt);
                }
            }
        }


        //获取截图时间极限可以控制在小于10ms 一般都在10~20ms  压测的话可以循环读取。
        private bool GetNormalDesktopToBitmap()
        {
            // xmlSharedScreen is 1-based. An index outside AllScreens throws, and the grab returns
            // false instead of using the primary screen.
            System.Windows.Forms.Screen screen = null;

            try
            {
                screen = System.Windows.Forms.Screen.AllScreens[AirScreenGlobalParameters.xmlSharedScreen - 1];
                if (screen == null)
                {
                    screen = System.Windows.Forms.Screen.PrimaryScreen;
                }
            }
            catch (Exception e)
            {
                return false;
            }


            // The bitmap, its Graphics and the native resources are rebuilt together, so the
            // native buffer matches the current screen bounds.
            if (screen.Bounds.Size != screenImg.Size)
            {
                graphScreenImg.Dispose();
                screenImg.Dispose();
                screenImg = new System.Drawing.Bitmap(screen.Bounds.Size.Width, screen.Bounds.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                graphScreenImg = System.Drawing.Graphics.FromImage(screenImg);
                NativeMethods.CreateGDIResource(screen.Bounds.Size.Width, screen.Bounds.Size.Height);
            }
            int sizeBuffer = 0;
            try
            {

                //拷贝图片到内存
                sizeBuffer = NativeMethods.CaptureOneFrame(screen.Bounds.Size.Width, screen.Bounds.Size.Height, screen.Bounds.X, screen.Bounds.Y);
            }
            catch (Exception e)
            {
                return false;
            }

            // Buffer, pixels and dimensions are set under the lock GetOneFrame copies under. Pulse
            // wakes a consumer that is waiting.
            lock (this)
            {
                // data holds stride × height bytes and is reallocated only when that product
                // changes. For example, a 7680-byte stride at 1080 rows needs 8,294,400 bytes.
                if (data.Length != sizeBuffer * screen.Bounds.Size.Height)
                {
                    data = new byte[sizeBuffer * screen.Bounds.Size.Height];
                }
                //直接拿到内存数据
                NativeMethods.GetData(data);
                //更新帧 这个是关键点 拿走的时候把-1 置位
                stride = sizeBuffer;
                width = screen.Bounds.Size.Width;
                height = screen.Bounds.Size.Height;
                frameIndex = 0;
                System.Threading.Monitor.Pulse(this);
            }

            return true;
        }


    }

    /// <summary>
    /// Captures one output of adapter 0 with DXGI desktop duplication. The capture thread rebuilds
    /// the duplication and its staging texture when access is lost, when an exception occurs or
    /// when the shared screen changes.
    /// </summary>
    public class DXGICaptureScreen : CaptureScreen
    {
        SharpDX.Direct3D11.Device device;
        SharpDX.DXGI.Factory1 factory;
        SharpDX.DXGI.Output1 output;
        const int numAdapter = 0;
        /// <summary>
        /// The zero-based index of the output being duplicated. ThreadProc compares it with
        /// xmlSharedScreen - 1 on each pass.
        /// </summary>
        int numOutput = 0;
        System.Threading.Thread captureThread;
        SharpDX.Direct3D11.Texture2DDescription texdes;
        SharpDX.Direct3D11.Texture2D screenTexture;

        SharpDX.DXGI.OutputDuplication duplicatedOutput;
        SharpDX.DXGI.Resource screenResource = null;//屏幕源
        SharpDX.DataStream dataStream = null;

        SharpDX.DXGI.Surface screenSurface = null;

        /// <summary>
        /// Waits and hands off like the GDI version. The stored pixels, however, are B8G8R8A8 rows
        /// with the texture pitch as this.stride, so RGBAtoRGB rewrites them into 24-bit rows using
        /// the padded stride computed here.
        /// </summary>
        public override bool GetOneFrame(out int width, out int height, ref byte[] screenData, out int stride, out int bitsPerPixel, out int frameIndex)
        {
            lock (this)
            {
                if (this.frameIndex == -1)
                {//没等到返回NO
                    if (!System.Threading.Monitor.Wait(this, 300))
                    {
                        width = -1;
                        height = -1;
                        frameIndex = -1;
                        bitsPerPixel = -1;
                        stride = -1;
                        return false;
                    }
                }
                width = this.width;
                height = this.height;
                frameIndex = this.frameIndex;
                // Destination rows are 3 bytes per pixel, rounded up to a multiple of 4. Width
                // 1920 gives 5760, which is already aligned. Width 1366 gives 4098, which rounds
                // to (1024 + 1) × 4 = 4100.
                if (width * 3 % 4 == 0)
                {
                    stride = width * 3;
                }
                else
                {
                    stride = (width * 3 / 4 + 1) * 4;
                }
                bitsPerPixel = 24;
                if (screenData.Length != stride * height)
                {
                    screenData = new byte[stride * height];
                }

                System.Array.Copy(data, screenData, stride * height);


                //横板横屏模式都这样处理
                ImageDataProcess.RGBAtoRGB(data, screenData, width, height, this.stride, stride);

                // After a timeout, the capture thread sets frameIndex to 0 without storing new
                // data, so the next call returns the previous pixels again.
                this.frameIndex = -1;

            }

            return true;
        }

        /// <summary>
        /// Builds a hardware Direct3D 11 device and wraps output numOutput of adapter 0 as Output1.
        /// The duplication itself is created by the capture thread on its first pass.
        /// </summary>
        public override void Start()
        {
            device = new SharpDX.Direct3D11.Device(SharpDX.Direct3D.DriverType.Hardware);
            factory = new SharpDX.DXGI.Factory1();
            output = new SharpDX.DXGI.Output1(factory.Adapters1[numAdapter].Outputs[numOutput].NativePointer);
            //设置截屏的线程
            captureThread = new System.Threading.Thread(ThreadProc);
            captureThread.Name = "[AS] DXGI Capture Screen";
            captureThread.Start();

        }

        /// <summary>
        /// Each acquired desktop image is copied into this CPU-readable staging texture so that it
        /// can be mapped. It is sized from the output's desktop bounds: left 1920 and right 3840
        /// give a width of 1920. Any previous texture is disposed first.
        /// </summary>
        private void CreateScreenTexture()
        {
            //建立接受屏幕数据的纹理
            texdes = new SharpDX.Direct3D11.Texture2DDescription();
            texdes.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read;
            texdes.BindFlags = SharpDX.Direct3D11.BindFlags.None;
            texdes.Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm;
            var desktopBounds = output.Description.DesktopBounds;
            texdes.Height = desktopBounds.Bottom - desktopBounds.Top;
            texdes.Width = desktopBounds.Right - desktopBounds.Left;
            texdes.OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None;
            texdes.MipLevels = 1;
            texdes.ArraySize = 1;
            texdes.SampleDescription.Count = 1;
            texdes.SampleDescription.Quality = 0;
            texdes.Usage = SharpDX.Direct3D11.ResourceUsage.Staging;

            if (screenTexture != null)
                screenTexture.Dispose();

            screenTexture = new SharpDX.Direct3D11.Texture2D(this.device, texdes);

        }

        //屏幕截取超时时间
        int timeout = 500;
        /// <summary>
        /// Waits up to timeout (500 ms) for a desktop update and stores the frame info and resource
        /// in the fields GetDesktopTextureToBuffer reads. A timeout means nothing changed and
        /// returns false. Lost access disposes the duplication so CreateDuplicatedOutput rebuilds
        /// it on the next pass. Any other error releases the frame and returns false.
        /// </summary>
        private bool AcquireNextFrame()
        {
            try
            {
                //获取一帧，屏幕截图中需要最耗时的地方
                duplicatedOutput.AcquireNextFrame(timeout, out this.duplicateFrameInformation, out screenResource);
                return true;
            }
            catch (SharpDX.SharpDXException e)
            {
                //超时直接忽略
                //超时时间要和帧绘制时间算好
                if (e.ResultCode.Code == SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                {
                    return false;
                }
                else if (e.ResultCode.Code == SharpDX.DXGI.ResultCode.AccessLost.Result.Code)
                {
                    duplicatedOutput.Dispose();
                    duplicatedOutput = null;
                    return false;
                }
                else
                {
                    duplicatedOutput.ReleaseFrame();
                    return false;
                }

            }

        }
        /// <summary>
        /// Returns at once while a duplication exists. On failure it sleeps 35 ms, which paces the
        /// caller's retry loop. On success it rebuilds the staging texture so that its size follows
        /// the newly duplicated output.
        /// </summary>
        private bool CreateDuplicatedOutput()
        {
            if (duplicatedOutput != null)
            {
                return true;
            }
            try
            {
                duplicatedOutput = output.DuplicateOutput(device);
            }
            catch (SharpDX.SharpDXException e)
            {
                duplicatedOutput = null;
                System.Threading.Thread.Sleep(35);
                return false;
            }
            CreateScreenTexture();
            return true;
        }

        private SharpDX.DXGI.OutputDuplicateFrameInformation duplicateFrameInformation;


        /// <summary>
        /// Must run between a successful AcquireNextFrame and ReleaseFrame, because it reads the
        /// resource that call stored. AccumulatedFrames of 0 means no new desktop image arrived, so
        /// nothing is copied and no consumer is woken. The acquired resource is disposed in both
        /// cases.
        /// </summary>
        void GetDesktopTextureToBuffer()
        {
            if (duplicateFrameInformation.AccumulatedFrames >= 1)
            {
                //截取到了屏幕转到内存
                using (var screenResource11 = screenResource.QueryInterface<SharpDX.Direct3D11.Resource>())
                {
                    this.device.ImmediateContext.CopyResource(screenResource11, screenTexture);
                }
                // A new Surface interface is queried for each frame and disposed after Unmap.
                screenSurface = screenTexture.QueryInterface<SharpDX.DXGI.Surface>();
                //映射到数据流
                SharpDX.DataRectangle dataRectangle = screenSurface.Map(SharpDX.DXGI.MapFlags.Read, out dataStream);
                lock (this)
                {
                    // data is sized from the mapped stream rather than from the width. The pitch
                    // stored as stride tells GetOneFrame where each row starts, since it can
                    // exceed width × 4.
                    if (data.Length != dataStream.Length)
                    {
                        data = new byte[dataStream.Length];
                    }
                    System.Runtime.InteropServices.Marshal.Copy(dataStream.DataPointer, data, 0, (int)dataStream.Length);
                    width = this.texdes.Width;
                    height = this.texdes.Height;

                    //首先肯定是32bit,没有理由问题出就出在这里stride, 老的是win7的系统，没有考虑stride的问题。红字不好处理
                    stride = dataRectangle.Pitch;
                    frameIndex = 0;

                    System.Threading.Monitor.Pulse(this);
                }
                dataStream.Close();
                screenSurface.Unmap();
                screenSurface.Dispose();

            }
            screenResource.Dispose();

        }

        /// <summary>
        /// Lets the catch below receive corrupted-state exceptions from native calls. An exception
        /// drops the duplication and the loop goes on, so it is made again on the next pass.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        void ThreadProc()
        {
            System.Diagnostics.Stopwatch swMain = new System.Diagnostics.Stopwatch();
            while (true)
            {
                try
                {


                    swMain.Restart();
                    long deltaTick;
                    //快照时间不能超过预期的周期时间，也就是1s的FPS次除，否则的话，插入一个等待时间。
                    if (AirScreenGlobalParameters.fullScreenMode == true || AirScreenGlobalParameters.xmlRecord == true)
                    {
                        deltaTick = (1000 / AirScreenGlobalParameters.fpsFullScreenMode);
                    }
                    else
                    {
                        deltaTick = 500;
                    }

                    // Switching screens swaps the Output1 and drops the duplication.
                    // CreateDuplicatedOutput then builds a new duplication, with a matching
                    // texture, for the new output.
                    if (numOutput != AirScreenGlobalParameters.xmlSharedScreen - 1)
                    {
                        numOutput = AirScreenGlobalParameters.xmlSharedScreen - 1;
                        using (var adapter = factory.GetAdapter1(numAdapter))
                        using (var newOutput = adapter.GetOutput(numOutput))
                        {
                            output.Dispose();
                            output = newOutput.QueryInterface<SharpDX.DXGI.Output1>();
                        }

                        if (duplicatedOutput != null)
                        {
                            duplicatedOutput.Dispose();
                            duplicatedOutput = null;
                        }
                    }
                    // When no duplication can be made, this pass skips the timing report and the
                    // sleep. The 35 ms wait inside CreateDuplicatedOutput paces the retries.
                    if (CreateDuplicatedOutput())
                    {
                        if (AcquireNextFrame())
                        {
                            GetDesktopTextureToBuffer();
                            try
                            {
                                // Each successful acquire is released before the next one. Lost
                                // access here also drops the duplication so it is rebuilt.
                                duplicatedOutput.ReleaseFrame();
                            }
                            catch (SharpDX.SharpDXException e)
                            {
                                if (e.ResultCode.Code == SharpDX.DXGI.ResultCode.AccessLost.Result.Code)
                                {
                                    duplicatedOutput.Dispose();
                                    duplicatedOutput = null;
                                }
                            }

                        }
                        else
                        {
                            //超时，此处为更新客户端心跳包, 超时认为当前屏幕没有改变
                            lock (this)
                            {
                                // The consumer re-reads the previous buffer, which lets
                                // ScreenFrameThread send repeats while the screen is still. Before
                                // any frame has been stored, width is 0, and ScreenFrameThread
                                // skips such frames.
                                frameIndex = 0;
                                System.Threading.Monitor.Pulse(this);
                            }
                        }
                        swMain.Stop();
                        GSet.aPP.CaptureFrameDone((int)swMain.ElapsedMilliseconds, "DXGI");
                        // 检测是否需要休眠等待
                        if (swMain.ElapsedMilliseconds < deltaTick)
                        {
                            // Sleeps only the part of deltaTick this pass did not use. With
                            // deltaTick 50, a 30 ms pass sleeps 20 ms and a 70 ms pass does not
                            // sleep.
                            System.Threading.Thread.Sleep((int)(deltaTick - swMain.ElapsedMilliseconds));
                        }
                    }
                }
                catch (Exception e)
                {
                    if (duplicatedOutput != null)
                    {
                        duplicatedOutput.Dispose();
                        duplicatedOutput = null;
                    }
                    System.Threading.Thread.Sleep(35);
                }
            }

        }



    }

}
