using System;
using System.Collections.Generic;

namespace AirScreenPCClient
{
    /// <summary>
    /// Process-wide settings and state. The xml fields are read from ClientConfig.xml by
    /// UHelper.LoadConfigureXML; each keeps its default when the file or its element is missing.
    /// </summary>
    static class AirScreenGlobalParameters
    {
        public enum AudioQualityOption
        {
            Mute,
            Low,
            Normal,
            High,
        }

        public enum ReverseConnectOption
        {
            Allow,
            NotAllow,
            CouldNotBeFound,
        }

        public enum AutoConnectOption
        {
            Allow,
            NotAllow,
        }

        #region Settings
        public static string xmlDeviceName = "";
        public static AudioQualityOption xmlAudioQualityOption = AudioQualityOption.Normal;
        public static ReverseConnectOption xmlReverseConnectOption = ReverseConnectOption.NotAllow;
        public static string xmlReverseConnectPinCode = "";
        public static AutoConnectOption xmlAutoConnectOption = AutoConnectOption.NotAllow;
        public static string xmlAutoConnectServerIP = "";
        public static string xmlLastConnectServerIP = "";
        public static bool xmlCloseToTray = false;
        public static bool xmlCursorSync = false;
        /// <summary>
        /// Screen number from 1.
        /// </summary>
        public static int xmlSharedScreen = 1;
        public static bool xmlDebugWindow = false;
        public static bool xmlDefaultFullScreenMode = false;
        public static bool xmlH264Accelerate = true;
        public static bool xmlAudioMute = false;
        public static int xmlMaxBitrateKB = 4096;
        public static bool xmlRecord = false;
        public static string xmlRecordEncodeMode = "";
        public static string xmlRecordFileName = "AirScreen Record";
        public static string xmlRecordFileType = "h264";
        public static string xmlRecordLocation = "";
        public static bool xmlRecordRemote = false;
        public static string xmlRecordRemoteName = "";
        public static string xmlRecordRemoteUser = "";
        public static string xmlRecordRemotePassword = "";
        public static string xmlAirScreenApSsid = "AirScreen";
        public static string xmlUSBModeAPSSID = "";
        public static string xmlUSBModeAPPassword = "";
        public static bool xmlUSBModeForceMode = false;
        #endregion

        #region Run-time state
        public static AirScreenClient mainWindow;
        /// <summary>
        /// Registered by name, so every copy of the client gets the same number.
        /// </summary>
        public static int msg = Win32Helper.RegisterWindowMessage("AirScreenPCClient.Show");
        public static int airScreenTCPPort = 17080;
        public static AirScreenServerAction airScreenServerAction;
        public static bool airScreenServerConnected = false;
        public static bool serverConnected = false;
        public static bool androidToolConnected = false;
        public static bool fullScreenMode = false;
        public static bool forceNewIType = true;
        /// <summary>
        /// The capture threads divide by it, so it never starts at 0.
        /// </summary>
        public static int fpsFullScreenMode = 20;
        public static int quickSyncMode = 2;
        public static bool emulatorMouse = false;
        public static bool hasTrayIcon = false;
        public static H264Encoder h264Encoder;
        public static CaptureScreen captureScreen;
        public static UACDesktopCaptureScreen captureUACDeskop;
        public static Queue<FileWrapper> fileQueue = new Queue<FileWrapper>();
        public static List<string> dragFileQueue = new List<string>();
        public static int fileId = 0;
        #endregion

        private static ProcessHintWindow hintWindow;

        /// <summary>
        /// Runs on the worker thread that AirScreenClient.Init starts. DXGI capture is tried first;
        /// GDI capture takes over where DXGI can't start.
        /// </summary>
        public static void Init()
        {
            airScreenServerAction = new AirScreenServerAction();
            h264Encoder = new H264Encoder();
            try
            {
                captureScreen = new DXGICaptureScreen();
                captureScreen.Start();
            }
            catch (Exception e)
            {
                GSet.aDC.LogData("Init", "DXGI capture failed, using GDI: " + e.Message);
                captureScreen = new GDICaptureScreen();
                captureScreen.Start();
            }
            captureUACDeskop = new UACDesktopCaptureScreen();
            captureUACDeskop.Start();
        }

        /// <summary>
        /// Opens the hint window on the UI thread, whatever thread calls.
        /// </summary>
        public static void ShowHintText(string text, int seconds)
        {
            mainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                hintWindow = new ProcessHintWindow(text, seconds);
                hintWindow.Show();
            }));
        }

        /// <summary>
        /// Closes the hint window on the UI thread, whatever thread calls; it may not have loaded yet.
        /// </summary>
        public static void CloseHintText()
        {
            mainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (hintWindow != null)
                {
                    hintWindow.CloseHintWindow();
                    hintWindow = null;
                }
            }));
        }
    }
}
