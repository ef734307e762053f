/*
 * Code-behind for the main WPF window of a screen-sharing client. It lists servers, connects to or
 * disconnects from the server chosen in IPBox, and moves between the main, search, settings and QR
 * views by resizing the window; a tray icon stays up alongside it. Window_Loaded starts Init on a
 * separate thread, and Init wires the airScreenServerAction callbacks (ShowTipInfo,
 * ClientStateChanged, UpdateProgress) back into the window; ConnectToServer waits on the auto
 * event until Init has signalled. Each connection runs on its own thread, and its state changes
 * come back through the dispatcher into SwitchState, which redraws the buttons and reports the
 * state over UDP to a local port. A one-second timer watches the link and retries auto-connect,
 * while a background thread broadcasts the device name every two seconds when reverse connection
 * is allowed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Input;
using AirScreenPCClient.Core;
using AirScreenPCClient.Controls;

namespace AirScreenPCClient
{
    public partial class AirScreenClient : Window
    {
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the caller is blocked until the UI thread reaches
        /// the action. Background priority means higher-priority work already queued, such as input
        /// and rendering, runs first.
        /// </summary>
        public void InvokeHelper(Action action)
        {
            Dispatcher.Invoke(DispatcherPriority.Background, action);
        }
        /// <summary>
        /// Created by Init on the background thread, not on the UI thread.
        /// </summary>
        private ScreenFrameHelper screenFrameHelper;
        /// <summary>
        /// Built by GenerateTrayIconAndMenu during Window_Loaded. Window_Closed and TerminalSelf
        /// dispose it, which takes the icon out of the notification area.
        /// </summary>
        private System.Windows.Forms.NotifyIcon trayIcon;
        /// <summary>
        /// SwitchView updates currentView and lastView together. lastView holds the view that was
        /// just left, which SearchBack_Click uses to return to Settings when the search was opened
        /// from there.
        /// </summary>
        private ClientView currentView = ClientView.MainView;
        private ClientView lastView = ClientView.MainView;
        /// <summary>
        /// Holds the last state passed to SwitchState. The power callback, the public
        /// ConnectToServer, the timer and the list handlers read it so they don't start a second
        /// connection while one is connecting or connected.
        /// </summary>
        private ClientState nowState;

        /// <summary>
        /// Init calls ConnectAPByConfig on it, and TerminalSelf calls RemoveAPConfig before killing
        /// the process.
        /// </summary>
        private NativeWifiHelper nativeWifiHelper = new NativeWifiHelper();
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so StatusTimer_Tick can touch controls
        /// directly. Window_Loaded starts it with a one-second interval.
        /// </summary>
        private DispatcherTimer statusTimer = new DispatcherTimer();

        /// <summary>
        /// CreateSubKey opens the key under the current user when it exists and creates it when it
        /// doesn't, so it is never missing when the window is built. Window_Loaded reads SERVERLIST
        /// from it.
        /// </summary>
        private RegistryKey lordetraRegkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\LordeTra\\AirScreenPCClient");
        private string processFilename = Process.GetCurrentProcess().MainModule.FileName;

        /// <summary>
        /// Both SearchLayout and MainLayout are bound to the same listener collection, so both
        /// views show one list. The event starts unsignalled, so a ConnectToServer call made before
        /// Init finishes waits for it.
        /// </summary>
        public AirScreenClient()
        {
            InitializeComponent();
            AirScreenGlobalParameters.mainWindow = this;
            SearchLayout.DataContext = AirScreenServerListener.Inst.ServerItemInfoList;
            MainLayout.DataContext = AirScreenServerListener.Inst.ServerItemInfoList;
            // The callback goes through the dispatcher before it reads nowState or changes
            // controls.
            SystemEvents.PowerModeChanged += PowerModeChangedCallback;
            SourceInitialized += AirScreenClient_SourceInitialized;
            auto = new AutoResetEvent(false);
        }

        /// <summary>
        /// The HwndSource exists only once SourceInitialized has fired, so adding the hook in the
        /// constructor would be too early. After this point WndProc sees the window's raw messages.
        /// </summary>
        private void AirScreenClient_SourceInitialized(object sender, EventArgs e)
        {
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Its field order and types must match the Win32 COPYDATASTRUCT that WM_COPYDATA points to
        /// in lParam, because Marshal.PtrToStructure copies it field by field.
        /// </summary>
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Three messages get handling, and every message returns zero. A message equal to
        /// AirScreenGlobalParameters.msg restores the window. WM_COPYDATA carries an ANSI string
        /// that becomes the auto-connect address and switches auto-connect on, so the timer
        /// connects on its next tick that falls on a multiple of five. Message 1280 disconnects and
        /// switches auto-connect off. Only the WM_COPYDATA branch sets handled, so WPF goes on to
        /// process the other messages too.
        /// </summary>
        protected IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == AirScreenGlobalParameters.msg)
            {
                Show();
                Activate();
                WindowState = System.Windows.WindowState.Normal;
            }
            else if (msg == win32.WM_COPYDATA)
            {
                COPYDATASTRUCT cp = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                // PtrToStringAnsi reads up to the first zero byte and ignores cbData, so the
                // address ends at the sender's terminator.
                string strPara = Marshal.PtrToStringAnsi(cp.lpData);

                lock (this)
                {
                    AirScreenGlobalParameters.xmlAutoConnectServerIP = strPara;
                    AirScreenGlobalParameters.xmlAutoConnectOption = AirScreenGlobalParameters.AutoConnectOption.Allow;
                }
                handled = true;
            }
            else if (msg == 1280)
            {
                // The disconnect happens first and NotAllow is set second, so the timer doesn't
                // reconnect on a later fifth tick.
                DisconnectFromServer();
                AirScreenGlobalParameters.xmlAutoConnectOption = AirScreenGlobalParameters.AutoConnectOption.NotAllow;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Only Suspend is acted on; resume and other modes are ignored. Invoke at Send, the
        /// highest dispatcher priority, blocks the event's thread until the UI thread has checked
        /// the state and disconnected.
        /// </summary>
        private void PowerModeChangedCallback(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                //Suspend
                Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                {
                    if (nowState == ClientState.Connected)
                    {
                        DisconnectFromServer();
                    }
                }));
            }
        }

        /// <summary>
        /// Restores the window, then calls the settings toggle. If Settings is already open, that
        /// call saves the settings and goes back to the main view instead of opening them.
        /// </summary>
        void OpenSettingsHandler(Object sender, EventArgs e)
        {
            Show();
            Activate();
            WindowState = System.Windows.WindowState.Normal;
            SettingsControl_MouseLeftButtonUp(null, null);
        }


        /// <summary>
        /// Chooses by the text of the tray menu item at index 2. Text containing "Disconnect"
        /// disconnects; otherwise, text containing "Connect" connects; any other text does nothing.
        /// Contains is case-sensitive here.
        /// </summary>
        void ConnectToggleHandler(Object sender, EventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (trayIcon.ContextMenu.MenuItems[2].Text.Contains("Disconnect"))
                {
                    // Disconnect
                    DisconnectControl_MouseLeftButtonUp(null, null);
                }
                else if (trayIcon.ContextMenu.MenuItems[2].Text.Contains("Connect"))
                {
                    // Connect
                    ConnectControl_MouseLeftButtonUp(null, null);
                }
            }));
        }

        /// <summary>
        /// Show brings back a window hidden by close-to-tray, and setting Normal restores one that
        /// is minimized.
        /// </summary>
        void ShowAirScreenHandler(Object sender, EventArgs e)
        {
            Show();
            Activate();
            WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Only a left click restores the window. Any exception while restoring goes to the console
        /// and is not passed on.
        /// </summary>
        void MouseEventHandler(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Show();
                    Activate();
                    WindowState = System.Windows.WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// The icon comes from an embedded resource looked up by its manifest name. The menu has
        /// three items: open, a separator (WinForms draws a "-" item as a separator line) and Exit.
        /// Exit is wired to Window_Closed, which ends the process.
        /// </summary>
        void GenerateTrayIconAndMenu()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when the name doesn't match an embedded
            // resource exactly, and the Icon constructor then throws.
            Stream iconStream = currentAssembly.GetManifestResourceStream("AirScreenPCClient.AirScreenPCClient.ico");

            trayIcon = new System.Windows.Forms.NotifyIcon();
            trayIcon.Icon = new System.Drawing.Icon(iconStream);
            trayIcon.Visible = true;
            trayIcon.MouseClick += MouseEventHandler;
            System.Windows.Forms.MenuItem[] childen = new System.Windows.Forms.MenuItem[]{
                new System.Windows.Forms.MenuItem("Open AirScreen",ShowAirScreenHandler),
                new System.Windows.Forms.MenuItem("-"), 
                new System.Windows.Forms.MenuItem("Exit",Window_Closed)
            };
            System.Windows.Forms.ContextMenu trayMenu = new System.Windows.Forms.ContextMenu(childen);
            trayIcon.ContextMenu = trayMenu;
            AirScreenGlobalParameters.hasTrayIcon = true;
        }

        private void Title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down. This handler runs on
            // MouseLeftButtonDown, so that holds.
            this.DragMove();
        }

        /// <summary>
        /// With close-to-tray set, the window is hidden and minimized, and the process and tray
        /// icon stay alive. Otherwise Window_Closed ends the process.
        /// </summary>
        private void CloseControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AirScreenGlobalParameters.xmlCloseToTray)
            {
                Hide();
                WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                Window_Closed(null, null);
            }
        }

        private void MinsizeControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void ConnectControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ConnectToServer();
        }

        private void ConnectingControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The flag is flipped before the matching request is sent. StatusTimer_Tick later compares
        /// the share button's isShare with this flag and clicks the button to bring it in line.
        /// </summary>
        private void FullScreenControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AirScreenGlobalParameters.fullScreenMode)
            {
                AirScreenGlobalParameters.fullScreenMode = false;
                AirScreenGlobalParameters.airScreenServerAction.SendClientRequestToThumbnailPacket();
            }
            else
            {
                AirScreenGlobalParameters.fullScreenMode = true;
                AirScreenGlobalParameters.airScreenServerAction.SendClientRequestToFullScreenPacket();
            }
        }

        private void DisconnectControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DisconnectFromServer();
        }

        /// <summary>
        /// Each state sets IPBox's state text and which action buttons show. nowState is stored
        /// last, and SendConnectionState then reads IPBox's state back, so SetState must run before
        /// it. Only Disconnected and Connected change the server list and the window height.
        /// </summary>
        private void SwitchState(ClientState state)
        {
            if (state == ClientState.Disconnected)
            {
                IPBox.SetState("Disconnected");
                // Only the height waits for the main view, so a disconnect while Settings or Search
                // is open does not resize that view; the buttons and list are restored either way.
                if(currentView==ClientView.MainView)
                {
                    TheWindow.BeginAnimation(HeightProperty, null);
                    TheWindow.Height = 442d;
                }
                FullScreenControl.Visibility = System.Windows.Visibility.Collapsed;
                DisconnectControl.Visibility = System.Windows.Visibility.Collapsed;
                ConnectControl.Visibility = System.Windows.Visibility.Visible;
                ConnectingControl.Visibility = System.Windows.Visibility.Collapsed;
                ServerListBox.Visibility = System.Windows.Visibility.Visible;
            }
            else if (state == ClientState.Connected)
            {
                IPBox.SetState("Connected");
                // SwitchView runs first, because it would otherwise size the main view at 294 or
                // 439 depending on the connected flag. The fixed 294 below then decides the
                // height; when the main view is already current, SwitchView returns at once and
                // only that line applies.
                SwitchView(ClientView.MainView);
                FullScreenControl.Visibility = System.Windows.Visibility.Visible;
                DisconnectControl.Visibility = System.Windows.Visibility.Visible;
                ConnectControl.Visibility = System.Windows.Visibility.Collapsed;
                ConnectingControl.Visibility = System.Windows.Visibility.Collapsed;
                ServerListBox.Visibility = System.Windows.Visibility.Collapsed;
                TheWindow.BeginAnimation(HeightProperty, null);
                TheWindow.Height = 294d;
            }
            else if (state == ClientState.Connecting)
            {
                // While connecting, only the connecting indicator shows. The server list and the
                // height stay as they were.
                IPBox.SetState("Connecting");
                FullScreenControl.Visibility = System.Windows.Visibility.Collapsed;
                DisconnectControl.Visibility = System.Windows.Visibility.Collapsed;
                ConnectControl.Visibility = System.Windows.Visibility.Collapsed;
                ConnectingControl.Visibility = System.Windows.Visibility.Visible;
            }
            else if (state == ClientState.Error)
            {
                // Error and Disabled bring the Connect button back but leave the list and the
                // height unchanged.
                IPBox.SetState("Error");
                FullScreenControl.Visibility = System.Windows.Visibility.Collapsed;
                DisconnectControl.Visibility = System.Windows.Visibility.Collapsed;
                ConnectControl.Visibility = System.Windows.Visibility.Visible;
                ConnectingControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (state == ClientState.Disabled)
            {
                IPBox.SetState("Disabled");
                FullScreenControl.Visibility = System.Windows.Visibility.Collapsed;
                DisconnectControl.Visibility = System.Windows.Visibility.Collapsed;
                ConnectControl.Visibility = System.Windows.Visibility.Visible;
                ConnectingControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            nowState = state;
            // Reports 1 only when IPBox's state is "Connected"; the other four states report 0.
            SendConnectionState();
        }

        /// <summary>
        /// Called through the server action's ShowTipInfo delegate. BeginInvoke queues the dialog
        /// on the UI thread and returns at once, so the caller is not held up by the modal dialog.
        /// </summary>
        private void ShowTipInfo(string title, string info)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                InfoTip infoTip = new InfoTip();
                infoTip.tbText.Text = info;
                // The dialog has 86 units of text space. Longer text grows the dialog by the
                // overflow, e.g. text 120 high gives Height + 34. The dialog is not laid out yet,
                // so the text is measured at its area's width: the window less border and margins.
                infoTip.tbText.Measure(new Size(infoTip.Width - 26d, double.PositiveInfinity));
                if (infoTip.tbText.DesiredSize.Height > 86d)
                {
                    infoTip.Height = infoTip.Height + infoTip.tbText.DesiredSize.Height - 86d;
                }
                // Only an empty string is swapped for the fixed default title; a null title is
                // passed through unchanged.
                infoTip.tbTitle.Text = title == "" ? "RALNOLIO AirScreen" : title;
                infoTip.ShowDialog();
            }));
        }

        /// <summary>
        /// Invoke is synchronous, so SwitchState has finished and nowState is updated before the
        /// calling thread continues.
        /// </summary>
        private void ClientStateChanged(ClientState state)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                SwitchState(state);
            }));
        }

        /// <summary>
        /// Runs on the thread that ConnectToServer starts. serverIPAddr is set before connecting,
        /// and Window_Closed later saves it as the last address even when the connection failed. On
        /// failure, this method leaves the Connecting state as it is.
        /// </summary>
        void ConnectToServerProc(object addrString)
        {
            string serverIP = addrString as string;
            AirScreenGlobalParameters.airScreenServerAction.serverIPAddr = serverIP;
            if (!AirScreenGlobalParameters.airScreenServerAction.ConnectToServer())
            {
                return;
            }
            if (AirScreenGlobalParameters.xmlDeviceName == "")
            {
                // An empty device name is replaced with "user@machine", for example "ann@PC1", and
                // that default is stored so later sends reuse it.
                AirScreenGlobalParameters.xmlDeviceName = System.Environment.UserName + "@" + System.Environment.MachineName;
            }
            UHelper.SendClientNameToServer(AirScreenGlobalParameters.xmlDeviceName);
            if (AirScreenGlobalParameters.xmlDefaultFullScreenMode)
            {
                AirScreenGlobalParameters.airScreenServerAction.SendClientRequestToFullScreenPacket();
            }
        }

        /// <summary>
        /// Returns false when the global connected flag is set, when IPBox gives no address (null),
        /// or when the PIN dialog doesn't return true. Otherwise it shows Connecting, starts the
        /// connect thread and returns true. The wait blocks the calling thread, which for clicks
        /// and the timer is the UI thread, until Init signals auto; once isInitReady is true, the
        /// wait is skipped.
        /// </summary>
        bool ConnectToServer()
        {
            if (AirScreenGlobalParameters.airScreenServerConnected)
                return false;
            if (!isInitReady)
            {
                auto.WaitOne();
            }
            string serverIP = IPBox.GetServerIP();
            if (serverIP == null)
                return false;

            string pinCode = IPBox.GetServerPinCode();
            // An empty PIN string skips the dialog. Any other PIN opens Window1 modally, and the
            // connection goes ahead only if ShowDialog returns true.
            if (pinCode != string.Empty)
            {
                Window1 window1 = new Window1(pinCode);
                if (!window1.ShowDialog().Value)
                    return false;
            }
                       
            // Connecting is shown before the thread starts, so the timer and the server-list
            // handlers, which skip while Connecting, ignore input until the state changes.
            SwitchState(ClientState.Connecting);

            // IsBackground is not set, so this is a foreground thread; the name only labels it.
            Thread connectToServerThread = new Thread(new ParameterizedThreadStart(ConnectToServerProc));
            connectToServerThread.Name = "[AS] Connecting To Server";
            connectToServerThread.Start(serverIP);
            return true;
        }

        /// <summary>
        /// Only the address from the endpoint is used; its port is ignored. It is written into
        /// IPBox first because the parameterless overload reads the address from there.
        /// </summary>
        public void ConnectToServer(IPEndPoint ep)
        {
            if (nowState == ClientState.Connected || nowState == ClientState.Connecting)
            {
                return;
            }
            IPBox.SetServerIP(ep.Address.ToString());
            ConnectToServer();
        }

        /// <summary>
        /// Does nothing unless the global connected flag is set, so callers such as WndProc, the
        /// power callback and the timer can call it without checking. It clears the connected and
        /// full-screen flags before SwitchState redraws the Disconnected layout.
        /// </summary>
        public void DisconnectFromServer()
        {
            if (!AirScreenGlobalParameters.airScreenServerConnected)
                return;
            AirScreenGlobalParameters.airScreenServerAction.DisconnectToServer();
            AirScreenGlobalParameters.airScreenServerConnected = false;
            AirScreenGlobalParameters.fullScreenMode = false;
            SwitchState(ClientState.Disconnected);
        }

        /// <summary>
        /// The order matters: disconnect, remove the tray icon and the AP configuration, then Kill.
        /// Kill ends the process at once, so nothing placed after it would run.
        /// </summary>
        private void TerminalSelf()
        {
            DisconnectFromServer();
            trayIcon.Dispose();
            nativeWifiHelper.RemoveAPConfig();
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Counts timer ticks from zero; only its remainder modulo 5 is used.
        /// </summary>
        private int time_count = 0;
        /// <summary>
        /// Runs once a second on the UI thread. If the connected flag is set but the server action
        /// reports the link is gone, it disconnects. It then keeps the share button in line with
        /// fullScreenMode, and on every fifth tick it may start an auto-connect.
        /// </summary>
        private void StatusTimer_Tick(object sender, EventArgs e)
        {
            if (AirScreenGlobalParameters.airScreenServerConnected)
            {
                if (!AirScreenGlobalParameters.airScreenServerAction.IsConnected())
                {
                    DisconnectFromServer();
                }
                // The first child of FullScreenControl is cast to btn_shareScreenControl. goClick
                // is called only when its isShare differs from the flag, so a match leaves it
                // alone.
                if ((FullScreenControl.Children[0] as btn_shareScreenControl).isShare != AirScreenGlobalParameters.fullScreenMode)
                {
                    (FullScreenControl.Children[0] as btn_shareScreenControl).goClick(null, null);
                }
            }
            lock (this)
            {
                // Because time_count starts at 0, the first attempt happens on the first tick and
                // then every 5 ticks (about 5 s at the 1 s interval). The lock matches the one in
                // WndProc, which rewrites the auto-connect target from another process. No attempt
                // starts while one is connecting or a dialog (the PIN) is open, as the timer
                // ticks on under ShowDialog.
                if (time_count % 5 == 0 && AirScreenGlobalParameters.xmlAutoConnectOption == AirScreenGlobalParameters.AutoConnectOption.Allow
                    && nowState != ClientState.Connecting && !System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                {
                    // The stored address is put into IPBox and ConnectToServer is called. That
                    // returns false straight away while the connected flag is set, so ticks 5, 10,
                    // 15 and so on do nothing during a live session.
                    IPBox.SetServerIP(AirScreenGlobalParameters.xmlAutoConnectServerIP);
                    ConnectToServer();
                }
            }
            // The increment comes after the check, so tick 0 qualifies.
            time_count++;
        }


        /// <summary>
        /// Setup runs in this order: the title with the assembly version, the close or minimize
        /// button, the tray icon, the Init thread, the digitizer DLL, the QuickSync probe, the
        /// saved server list, the timer, the window handle, remote control and the broadcast
        /// thread.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mainTitleText.Text = "RALNOLIO AirScreen V" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (AirScreenGlobalParameters.xmlCloseToTray)
            {
                CloseControl.Visibility = System.Windows.Visibility.Collapsed;
                MinimizeControl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CloseControl.Visibility = System.Windows.Visibility.Visible;
                MinimizeControl.Visibility = System.Windows.Visibility.Collapsed;
            }

            GenerateTrayIconAndMenu();
            // Init runs on a foreground thread without a name; ConnectToServer waits on the auto
            // event for it to finish.
            Thread InitThread = new Thread(Init);
            InitThread.Start();


            try
            {
                // A nonzero return turns on emulatorMouse. An exception, for example when the DLL
                // can't be loaded, shows its text and kills the process.
                int x = ImageDataProcess.fnInitPQVirutalDigitizerDll();
                if (x != 0)
                {
                    AirScreenGlobalParameters.emulatorMouse = true;
                }
            }
            catch (Exception ex)
            {
                InfoTip.Show(ex.ToString());
                Process.GetCurrentProcess().Kill();
            }

            try
            {
                // With H.264 acceleration on, modes 0, 1 and 2 are tried in that order, and the
                // first one whose InitQuickSync returns 0 is kept. Each attempt is deinitialized
                // at once, so this only probes. If all three fail, quickSyncMode stays at 2; with
                // acceleration off, only 2 is tried. After an exception, the mode is whichever
                // value was set last.
                int[] checkMode;
                if (AirScreenGlobalParameters.xmlH264Accelerate)
                    checkMode = new int[] { 0, 1, 2 };
                else
                    checkMode = new int[] { 2 };

                foreach (var checkmode in checkMode)
                {
                    AirScreenGlobalParameters.quickSyncMode = checkmode;

                    int x = ImageDataProcess.InitQuickSync(1920, 1080, 10, 300, AirScreenGlobalParameters.quickSyncMode);
                    ImageDataProcess.DeinitQuickSync();
                    if (x == 0)
                        break;
                }
            }
            catch (Exception ex2 )
            {
                MessageBox.Show(ex2.ToString());
            }

            // The mode chosen by the probe is passed to GSet.aDC.SetQuickSyncMode.
            GSet.aDC.SetQuickSyncMode(AirScreenGlobalParameters.quickSyncMode);
            // The registry value is split on newline characters, and a missing value yields an
            // empty list. For example, "a\nb\n" gives ["a","b"] because the empty tail is skipped,
            // while "a\n\nb" gives ["a","","b"] because an empty middle piece is kept.
            String serverListStr = (string)lordetraRegkey.GetValue("SERVERLIST", "");
            List<String> serverList = new List<string>();
            while (true)
            {
                int split = serverListStr.IndexOf("\n");
                if (split < 0)
                {
                    if(serverListStr!="")
                        serverList.Add(serverListStr);
                    break;
                }
                else
                {
                    serverList.Add(serverListStr.Substring(0, split));
                    serverListStr = serverListStr.Substring(split + 1);
                }

            }
            // The debug window opens at startup only when xmlDebugWindow is set.
            if (AirScreenGlobalParameters.xmlDebugWindow)
            {
                GSet.aDC.Show();                
            }

            // Fills IPBox with the address that Window_Closed saved to the XML file last time.
            IPBox.SetServerIP(AirScreenGlobalParameters.xmlLastConnectServerIP);
            var serverListner = AirScreenServerListener.Inst;
            statusTimer.Tick += StatusTimer_Tick;
            // A DispatcherTimer fires its first Tick one interval after Start, so the first
            // auto-connect check comes about one second after loading.
            statusTimer.Interval = new TimeSpan(0, 0, 1);
            statusTimer.Start();
            // The handle is kept for AudioFrameHelper.Mute and UnMute in the screen-mode handler.
            var wih = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this));
            hwnd = wih.Handle;
            asRemoteControl = new AirScreenRemoteControl();
            // A background thread doesn't keep the process alive; its endless loop ends with the
            // process.
            Thread clientInformationThread = new Thread(UdpSendClientInformationThreadRun);
            clientInformationThread.Name = "[AS] Client Information Broadcast";
            clientInformationThread.IsBackground = true;
            clientInformationThread.Start();
        }

        private AirScreenPCClient.Core.AirScreenRemoteControl asRemoteControl;

        private IntPtr hwnd;
        /// <summary>
        /// Acts only when xmlAudioMute is set: it mutes when entering full screen and unmutes when
        /// leaving. With the option off, a mode change leaves the audio as it was.
        /// </summary>
        private void airScreenServerAction_onScreenModeChange()
        {
            if (AirScreenGlobalParameters.xmlAudioMute)
            {
                if (AirScreenGlobalParameters.fullScreenMode)
                {
                    AudioFrameHelper.Mute(hwnd);
                }
                else
                {
                    AudioFrameHelper.UnMute(hwnd);
                }
            }
        }

        /// <summary>
        /// Set by Init only after it signals auto; once true, ConnectToServer no longer waits.
        /// </summary>
        bool isInitReady = false;
        /// <summary>
        /// An AutoResetEvent releases a single waiter for each Set and then resets itself.
        /// </summary>
        private AutoResetEvent auto;
        /// <summary>
        /// Runs on the thread started in Window_Loaded. It connects the AP by configuration,
        /// initializes the global parameters, creates the frame helper and wires the server-action
        /// callbacks, and only then signals that it is ready.
        /// </summary>
        void Init()
        {
            nativeWifiHelper.ConnectAPByConfig();
            AirScreenGlobalParameters.Init();
            screenFrameHelper = new ScreenFrameHelper();
            if (AirScreenGlobalParameters.airScreenServerAction != null)
            {
                AirScreenGlobalParameters.airScreenServerAction.ShowTipInfo = ShowTipInfo;
                AirScreenGlobalParameters.airScreenServerAction.ClientStateChanged = ClientStateChanged;
                AirScreenGlobalParameters.airScreenServerAction.UpdateProgree = UpdateProgress;
            }
            AirScreenGlobalParameters.airScreenServerAction.onScreenModeChange += airScreenServerAction_onScreenModeChange;
            // Set comes before isInitReady, so a ConnectToServer already blocked in WaitOne is
            // released.
            auto.Set();
            isInitReady = true;
        }

        /// <summary>
        /// Also wired to the tray's Exit item. It disposes remote control and the tray icon and
        /// saves the last server address to XML. Kill then ends the process at once, including
        /// foreground threads such as a running connect thread.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            asRemoteControl.Dispose();
            trayIcon.Visible = false;
            trayIcon.Dispose();
            UHelper.WriteKeyValueToXML("LastConnectServerIP", AirScreenGlobalParameters.airScreenServerAction.serverIPAddr);

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Every two seconds, and only while the reverse-connect option is Allow, it broadcasts a
        /// packet to airScreenTCPPort. The packet is a fixed 4-byte header value, a 4-byte total
        /// length and the UTF-8 device name. For example, the name "ab" gives a 10-byte buffer with
        /// 10 stored in bytes 4 to 7. BitConverter writes in the machine's byte order. NotAllow and
        /// CouldNotBeFound send nothing.
        /// </summary>
        void UdpSendClientInformationThreadRun()
        {
            UdpClient updnLink = new UdpClient();
            updnLink.Connect(IPAddress.Broadcast, AirScreenGlobalParameters.airScreenTCPPort);
            while (true)
            {
                if (AirScreenGlobalParameters.xmlReverseConnectOption == AirScreenGlobalParameters.ReverseConnectOption.Allow)
                {
                    byte[] nameArray = Encoding.UTF8.GetBytes(AirScreenGlobalParameters.xmlDeviceName == "" ? System.Environment.UserName + "@" + System.Environment.MachineName : AirScreenGlobalParameters.xmlDeviceName);
                    byte[] buffer = new byte[8 + nameArray.Length];
                    Array.Copy(BitConverter.GetBytes(1347485726), 0, buffer, 0, 4);
                    Array.Copy(BitConverter.GetBytes(buffer.Length), 0, buffer, 4, 4);
                    Array.Copy(nameArray, 0, buffer, 8, nameArray.Length);
                    // Passed by ref so that UdpSendPackage can replace a socket that failed.
                    UdpSendPackage(ref updnLink, buffer, buffer.Length);
                }
                Thread.Sleep(2000);

            }
        }
        /// <summary>
        /// A socket whose local address is loopback is reconnected to broadcast instead of sending.
        /// A socket that fails is closed, and the caller gets the new one.
        /// </summary>
        private void UdpSendPackage(ref UdpClient uc, byte[] buf, int len)
        {
            try
            {
                // When the socket's local address is loopback, this call sends nothing and
                // connects again, so the route is looked up anew before the next attempt two
                // seconds later. The packet for this round is dropped.
                if ((uc.Client.LocalEndPoint as IPEndPoint).Address.ToString() != "127.0.0.1")
                {
                    uc.Send(buf, len);
                }
                else
                {
                    uc.Connect(IPAddress.Broadcast, AirScreenGlobalParameters.airScreenTCPPort);
                }
            }
            catch
            {
                // Any exception closes the socket and opens a fresh one aimed at the broadcast
                // address; the packet that failed is not sent again.
                uc.Close();
                uc = new UdpClient();
                uc.Connect(IPAddress.Broadcast, AirScreenGlobalParameters.airScreenTCPPort);
            }
        }

        #region Sort of layout control
        /// <summary>
        /// Does nothing when the view is already current. Otherwise it shows exactly one of the
        /// main, search or settings layouts and sets the window height: main is 294 when connected
        /// and 439 when not, search is 400, and settings is the sum of its sections.
        /// </summary>
        private void SwitchView(ClientView clientView)
        {
            if (currentView == clientView)
            {
                return;
            }

            double height = 0d;

            ((this.Resources["SwitchViewStoryboard"] as Storyboard)
                .Children[0] as DoubleAnimationUsingKeyFrames)
                .KeyFrames[0] 
                .Value = TheWindow.ActualHeight;

            if (clientView == ClientView.MainView)
            {
                // Uses the global connected flag, not nowState, so a Connecting or Error state
                // counts as not connected and gets 439.
                height = AirScreenGlobalParameters.airScreenServerConnected ? 294 : 439;
                MainLayout.Visibility = System.Windows.Visibility.Visible;
                SearchLayout.Visibility = System.Windows.Visibility.Collapsed;
                SettingsLayout.Visibility = System.Windows.Visibility.Collapsed;
                QrCodeLayout.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (clientView == ClientView.SearchView)
            {
                height = 400d;
                MainLayout.Visibility = System.Windows.Visibility.Collapsed;
                SearchLayout.Visibility = System.Windows.Visibility.Visible;
                SettingsLayout.Visibility = System.Windows.Visibility.Collapsed;
                QrCodeLayout.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (clientView == ClientView.SettingsView)
            {
                // The settings height is the title bar (37) plus each section, plus the OK button
                // (60) and the separator (1). For example, with reverse connect off and one
                // screen: 37+68+68+40+40+80+40+0+61 = 434.
                height = 37d + GetSettingControlHeight(DeviceNameControl) +
                    GetSettingControlHeight(AudioQualityControl) +
                    GetSettingControlHeight(BackLinkControl) +
                    40d +    // Close to Tray
                    GetSettingControlHeight(AutoConnectControl) +
                    GetSettingControlHeight(CursorSyncControl) +
                    GetSettingControlHeight(SharedScreenControl) + 60d + 1d;    // 60 + 1 separate
                MainLayout.Visibility = System.Windows.Visibility.Collapsed;
                SearchLayout.Visibility = System.Windows.Visibility.Collapsed;
                SettingsLayout.Visibility = System.Windows.Visibility.Visible;
                QrCodeLayout.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The reverse-connection storyboards hold the height after they end; release it first.
            TheWindow.BeginAnimation(HeightProperty, null);
            TheWindow.SetValue(HeightProperty, height);
            
            // lastView takes the view being left before currentView changes; SearchBack_Click
            // relies on that to go back to Settings.
            lastView = currentView;
            currentView = clientView;
        }

        /// <summary>
        /// Only writes the window's actual height to the console.
        /// </summary>
        private void AirScreenClient_Completed(object sender, EventArgs e)
        {
            Console.WriteLine(TheWindow.ActualHeight);
        }

        /// <summary>
        /// The same button opens and closes Settings. Closing saves the values through
        /// UpdateSettings, which also detaches the change handlers, before going back to the main
        /// view. Opening runs InitSettings first, so the controls already hold the stored values
        /// when the view appears.
        /// </summary>
        private void SettingsControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currentView == ClientView.SettingsView)
            {
                UpdateSettings();
                SwitchView(ClientView.MainView);
                return;
            }
            InitSettings();
            SwitchView(ClientView.SettingsView);
        }

        /// <summary>
        /// The address is the last IPv4, non-loopback entry that DNS returns for the host name,
        /// because each match overwrites the one before. With none, only the name and a newline are
        /// encoded. The image is rebuilt on every opening, and a second click hides the layout.
        /// </summary>
        private void QrCodeControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string deviceName = AirScreenGlobalParameters.xmlDeviceName == "" ? System.Environment.UserName + "@" + System.Environment.MachineName : AirScreenGlobalParameters.xmlDeviceName;
            var iparray = Dns.GetHostAddresses(Dns.GetHostName());
            string ipstr = "";
            foreach (var ip in iparray)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork && ip.ToString() != "127.0.0.1")
                {
                    ipstr = ip.ToString();
                }
            }
            if (QrCodeLayout.Visibility == System.Windows.Visibility.Collapsed)
            {
                // The code holds the name and the address on two lines. OnLoad decodes the PNG at
                // once, so the stream can be closed right after.
                byte[] png = QRCoder.PngByteQRCodeHelper.GetQRCode(deviceName + "\n" + ipstr, QRCoder.QRCodeGenerator.ECCLevel.M, 8);
                var qrImage = new System.Windows.Media.Imaging.BitmapImage();
                using (var pngStream = new MemoryStream(png))
                {
                    qrImage.BeginInit();
                    qrImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    qrImage.StreamSource = pngStream;
                    qrImage.EndInit();
                }
                QrCodeLayout.Children.Clear();
                QrCodeLayout.Children.Add(new Image { Source = qrImage, Stretch = Stretch.Uniform, Margin = new Thickness(24) });
                QrCodeLayout.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                QrCodeLayout.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        #region Search View
        #region Search Control
        // magic key
        private string magicKey="";

        /// <summary>
        /// Returns to Settings when the search was opened from there, for example through the
        /// auto-connect box; otherwise it returns to the main view.
        /// </summary>
        private void SearchBack_Click(object sender, RoutedEventArgs e)
        {
            if (lastView == ClientView.SettingsView)
            {
                SwitchView(ClientView.SettingsView);
                return;
            }
            SwitchView(ClientView.MainView);
        }

        /// <summary>
        /// Goes back to Settings and copies the selected server's Info1 into the auto-connect box.
        /// With nothing selected, the box keeps its value. Nothing is stored until UpdateSettings
        /// runs.
        /// </summary>
        private void SearchOkControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ServerItemInfo info = SearchListBox.SelectedItem as ServerItemInfo;
            SwitchView(ClientView.SettingsView);
            if (info != null)
            {
                AutoConnectIPBox.SetServerIp(info.Info1);
            }
        }
        #endregion
        #region Settings Control
        /// <summary>
        /// Each control is set from its stored value before its change handlers are attached, so
        /// these assignments don't fire them. Setting BackLinkToggle to true, for example, would
        /// otherwise start the grow storyboard and reset the visibility toggle. An audio option
        /// outside the four listed values leaves the combo box index as it was.
        /// </summary>
        private void InitSettings()
        {
            DeviceNameBox.SetName(AirScreenGlobalParameters.xmlDeviceName);
            if (AirScreenGlobalParameters.xmlAudioQualityOption == AirScreenGlobalParameters.AudioQualityOption.Mute)
            {
                AudioQualityCombox.SelectedIndex = 0;
            }
            else if (AirScreenGlobalParameters.xmlAudioQualityOption == AirScreenGlobalParameters.AudioQualityOption.Low)
            {
                AudioQualityCombox.SelectedIndex = 1;
            }
            else if (AirScreenGlobalParameters.xmlAudioQualityOption == AirScreenGlobalParameters.AudioQualityOption.Normal)
            {
                AudioQualityCombox.SelectedIndex = 2;
            }
            else if (AirScreenGlobalParameters.xmlAudioQualityOption == AirScreenGlobalParameters.AudioQualityOption.High)
            {
                AudioQualityCombox.SelectedIndex = 3;
            }
            AudioQualityCombox.SelectionChanged += AudioQualityCombox_SelectionChanged;
            if (AirScreenGlobalParameters.xmlReverseConnectOption == AirScreenGlobalParameters.ReverseConnectOption.NotAllow)
            {
                BackLinkToggle.IsChecked = false;
                BackLinkOptionControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Checked only for Allow; CouldNotBeFound shows the options with visibility off.
                BackLinkVisibilityToggle.IsChecked =
                    AirScreenGlobalParameters.xmlReverseConnectOption == AirScreenGlobalParameters.ReverseConnectOption.Allow;
                PasswordControl.SetPassword(AirScreenGlobalParameters.xmlReverseConnectPinCode);
                BackLinkToggle.IsChecked = true;
                BackLinkOptionControl.Visibility = System.Windows.Visibility.Visible;
            }
            BackLinkVisibilityToggle.Checked += BackLinkVisibilityToggle_Checked;
            BackLinkVisibilityToggle.Unchecked += BackLinkVisibilityToggle_Unchecked;
            BackLinkToggle.Checked += BackLinkToggle_Checked;
            BackLinkToggle.Unchecked += BackLinkToggle_Unchecked;

            AutoConnectToggle.IsChecked = AirScreenGlobalParameters.xmlAutoConnectOption ==
                AirScreenGlobalParameters.AutoConnectOption.Allow;
            AutoConnectIPBox.SetServerIp(AirScreenGlobalParameters.xmlAutoConnectServerIP);
            AutoConnectToggle.Checked += AutoConnectToggle_Checked;
            AutoConnectToggle.Unchecked += AutoConnectToggle_Unchecked;

            if (AirScreenGlobalParameters.xmlCloseToTray)
            {
                CloseToTrayToggle.IsChecked = true;
            }
            else
            {
                CloseToTrayToggle.IsChecked = false;
            }
            CloseToTrayToggle.Checked += CloseToTrayToggle_Checked;
            CloseToTrayToggle.Unchecked += CloseToTrayToggle_Unchecked;

            if (AirScreenGlobalParameters.xmlCursorSync)
            {
                CursorSyncToggle.IsChecked = true;
            }
            else
            {
                CursorSyncToggle.IsChecked = false;
            }
            CursorSyncToggle.Checked += CursorSyncToggle_Checked;
            CursorSyncToggle.Unchecked += CursorSyncToggle_Unchecked;

            // The shared-screen section shows, and gets its handlers, only with exactly two
            // screens. With one or three screens it is collapsed. Removing handlers that were
            // never added, as UpdateSettings does, has no effect.
            if (System.Windows.Forms.Screen.AllScreens.Count() == 2)
            {
                SharedScreenControl.Visibility = System.Windows.Visibility.Visible;

                // A stored value of 2 means checked; any other value means unchecked.
                if (AirScreenGlobalParameters.xmlSharedScreen == 2)
                {
                    SharedScreenToggle.IsChecked = true;
                }
                else
                {
                    SharedScreenToggle.IsChecked = false;
                }
                SharedScreenToggle.Checked += SharedScreenToggle_Checked;
                SharedScreenToggle.Unchecked += SharedScreenToggle_Unchecked;
            }
            else
            {
                SharedScreenControl.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies each control back into the global settings, detaches the handlers that
        /// InitSettings attached, and writes everything to XML. The shared-screen value is not read
        /// here; its handlers store it at once when the toggle changes.
        /// </summary>
        private void UpdateSettings()
        {
            AirScreenGlobalParameters.xmlDeviceName = DeviceNameBox.GetName();


            // A SelectedIndex of -1, meaning no selection, leaves the stored audio option
            // unchanged.
            if (AudioQualityCombox.SelectedIndex == 0)
            {
                AirScreenGlobalParameters.xmlAudioQualityOption = AirScreenGlobalParameters.AudioQualityOption.Mute;
            }
            else if (AudioQualityCombox.SelectedIndex == 1)
            {
                AirScreenGlobalParameters.xmlAudioQualityOption = AirScreenGlobalParameters.AudioQualityOption.Low;
            }
            else if (AudioQualityCombox.SelectedIndex == 2)
            {
                AirScreenGlobalParameters.xmlAudioQualityOption = AirScreenGlobalParameters.AudioQualityOption.Normal;
            }
            else if (AudioQualityCombox.SelectedIndex == 3)
            {
                AirScreenGlobalParameters.xmlAudioQualityOption = AirScreenGlobalParameters.AudioQualityOption.High;
            }
            AudioQualityCombox.SelectionChanged -= AudioQualityCombox_SelectionChanged;


            // Reverse-connect state is decided by the two toggles: on and visible gives Allow, on
            // and hidden gives CouldNotBeFound, and off gives NotAllow. A null IsChecked on the
            // main toggle leaves the option as it was.
            if (BackLinkToggle.IsChecked == true && BackLinkVisibilityToggle.IsChecked == true)
            {
                AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.Allow;
            }
            else if (BackLinkToggle.IsChecked == true && BackLinkVisibilityToggle.IsChecked == false)
            {
                AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.CouldNotBeFound;
            }
            else if (BackLinkToggle.IsChecked == false)
            {
                AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.NotAllow;
            }
            // The PIN is stored even when reverse connect is off.
            AirScreenGlobalParameters.xmlReverseConnectPinCode = PasswordControl.GetPassword();
            BackLinkVisibilityToggle.Checked -= BackLinkVisibilityToggle_Checked;
            BackLinkVisibilityToggle.Unchecked -= BackLinkVisibilityToggle_Unchecked;
            BackLinkToggle.Checked -= BackLinkToggle_Checked;
            BackLinkToggle.Unchecked -= BackLinkToggle_Unchecked;

            AirScreenGlobalParameters.xmlAutoConnectOption = AutoConnectToggle.IsChecked == true ?
                AirScreenGlobalParameters.AutoConnectOption.Allow :
                AirScreenGlobalParameters.AutoConnectOption.NotAllow;
            AirScreenGlobalParameters.xmlAutoConnectServerIP = AutoConnectIPBox.GetServerIp();
            AutoConnectToggle.Checked -= AutoConnectToggle_Checked;
            AutoConnectToggle.Unchecked -= AutoConnectToggle_Unchecked;

            if (CloseToTrayToggle.IsChecked == true)
            {
                AirScreenGlobalParameters.xmlCloseToTray = true;
            }    
            else
            {
                AirScreenGlobalParameters.xmlCloseToTray = false;
            }
            CloseToTrayToggle.Checked -= CloseToTrayToggle_Checked;
            CloseToTrayToggle.Unchecked -= CloseToTrayToggle_Unchecked;

            if (CursorSyncToggle.IsChecked == true)
            {
                AirScreenGlobalParameters.xmlCursorSync = true;
            }
            else
            {
                AirScreenGlobalParameters.xmlCursorSync = false;
            }
            CursorSyncToggle.Checked -= CursorSyncToggle_Checked;
            CursorSyncToggle.Unchecked -= CursorSyncToggle_Unchecked;
            SharedScreenToggle.Checked -= SharedScreenToggle_Checked;
            SharedScreenToggle.Unchecked -= SharedScreenToggle_Unchecked;

            UHelper.WriteSettingsToXML();
        }

        /// <summary>
        /// Stores the name at once and, while connected, sends it to the server at once, unless it
        /// is empty.
        /// </summary>
        private void DeviceNameBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AirScreenGlobalParameters.xmlDeviceName = DeviceNameBox.GetName();
            if (AirScreenGlobalParameters.airScreenServerConnected && AirScreenGlobalParameters.xmlDeviceName != "")
            {
                UHelper.SendClientNameToServer(AirScreenGlobalParameters.xmlDeviceName);
            }
        }

        /// <summary>
        /// Sends the new index (0 mute through 3 high) to the server as soon as it changes. The
        /// stored option changes only when UpdateSettings runs.
        /// </summary>
        private void AudioQualityCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AirScreenGlobalParameters.airScreenServerAction.AudiocConfigAction(AudioQualityCombox.SelectedIndex);
        }

        /// <summary>
        /// The storyboard grows the window from its current height by 84, the option panel that
        /// GetSettingControlHeight adds, for example from 434 to 518. Turning the feature on starts
        /// it as CouldNotBeFound and unchecks visibility; if visibility was checked, its Unchecked
        /// handler runs and sets the same value.
        /// </summary>
        private void BackLinkToggle_Checked(object sender, RoutedEventArgs e)
        {
            ((this.Resources["BackLinkTurnOnStoryboard"] as Storyboard)
                .Children[0] as DoubleAnimationUsingKeyFrames)
                .KeyFrames[0]
                .Value = this.ActualHeight;
            ((this.Resources["BackLinkTurnOnStoryboard"] as Storyboard)
                .Children[0] as DoubleAnimationUsingKeyFrames)
                .KeyFrames[1]
                .Value = this.ActualHeight + 84d;
            (this.Resources["BackLinkTurnOnStoryboard"] as Storyboard)
                .Begin();

            BackLinkOptionControl.Visibility = System.Windows.Visibility.Visible;
            AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.CouldNotBeFound;
            BackLinkVisibilityToggle.IsChecked = false;
        }

        /// <summary>
        /// Mirrors the handler above: the window shrinks by 84 and reverse connect becomes
        /// NotAllow.
        /// </summary>
        private void BackLinkToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            ((this.Resources["BackLinkTurnOffStoryboard"] as Storyboard)
                .Children[0] as DoubleAnimationUsingKeyFrames)
                .KeyFrames[0]
                .Value = this.ActualHeight;
            ((this.Resources["BackLinkTurnOffStoryboard"] as Storyboard)
                .Children[0] as DoubleAnimationUsingKeyFrames)
                .KeyFrames[1]
                .Value = this.ActualHeight - 84d;
            (this.Resources["BackLinkTurnOffStoryboard"] as Storyboard)
                .Begin();
            BackLinkOptionControl.Visibility = System.Windows.Visibility.Collapsed;
            AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.NotAllow;
        }

        /// <summary>
        /// The global value changes at once rather than waiting for UpdateSettings, and
        /// GetSettingControlHeight reads it the next time the settings height is worked out.
        /// </summary>
        private void BackLinkVisibilityToggle_Checked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.Allow;
        }

        private void BackLinkVisibilityToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlReverseConnectOption = AirScreenGlobalParameters.ReverseConnectOption.CouldNotBeFound;
        }

        /// <summary>
        /// Auto-connect takes effect at once, so the timer can connect while Settings is still
        /// open. It uses the stored xmlAutoConnectServerIP, which takes the box's value only when
        /// UpdateSettings runs.
        /// </summary>
        private void AutoConnectToggle_Checked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlAutoConnectOption = AirScreenGlobalParameters.AutoConnectOption.Allow;
        }

        /// <summary>
        /// Swaps the title-bar buttons at once, so the visible one matches what closing will do.
        /// </summary>
        private void CloseToTrayToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlCloseToTray = false;

            MinimizeControl.Visibility = System.Windows.Visibility.Collapsed;
            CloseControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// With close-to-tray on, the minimize button shows and CloseControl is collapsed.
        /// </summary>
        private void CloseToTrayToggle_Checked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlCloseToTray = true;

            MinimizeControl.Visibility = System.Windows.Visibility.Visible;
            CloseControl.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void AutoConnectToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlAutoConnectOption = AirScreenGlobalParameters.AutoConnectOption.NotAllow;
        }

        /// <summary>
        /// Stored as 2 for checked and 1 for unchecked; InitSettings reads 2 as checked.
        /// </summary>
        private void SharedScreenToggle_Checked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlSharedScreen = 2;
        }

        private void SharedScreenToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            AirScreenGlobalParameters.xmlSharedScreen = 1;
        }

        /// <summary>
        /// Stored at once; UpdateSettings writes the toggle's final value again.
        /// </summary>
        private void CursorSyncToggle_Checked(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Turn On cursor Sync");
            AirScreenGlobalParameters.xmlCursorSync = true;
        }

        private void CursorSyncToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Turn Off Cursor Sync");
            AirScreenGlobalParameters.xmlCursorSync = false;
        }

        /// <summary>
        /// Opens the search view. Because lastView becomes Settings, both SearchBack and SearchOk
        /// return there.
        /// </summary>
        private void AutoConnectIPBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SwitchView(ClientView.SearchView);
        }
        /// <summary>
        /// Returns the fixed height of each settings section, matched by Equals against the named
        /// controls; anything else gives 0. The reverse-connect section is 40 when the stored
        /// option is NotAllow and 124 for the other options, since the option panel adds 84.
        /// </summary>
        private double GetSettingControlHeight(Object control)
        {
            if (control.Equals(DeviceNameControl))
            {
                return 68d;
            }
            else if (control.Equals(AudioQualityControl))
            {
                return 68d;
            }
            else if (control.Equals(BackLinkControl))
            {
                return AirScreenGlobalParameters.xmlReverseConnectOption == AirScreenGlobalParameters.ReverseConnectOption.NotAllow
                    ? 40d : 40d + 84d;
            }
            else if (control.Equals(AutoConnectControl))
            {
                return 80d;
            }
            else if (control.Equals(CursorSyncControl))
            {
                return 40d;
            }
            else if (control.Equals(SharedScreenControl))
            {
                // Screens.Count() is called on each use, so the height follows the current monitor
                // count; as in InitSettings, the section shows with exactly two screens.
                return System.Windows.Forms.Screen.AllScreens.Count() != 2 ? 0 : 40d + 84d + 1d;
            }
            else
            {
                return 0d;
            }
        }
        #endregion
        #region Client List View Control
        /// <summary>
        /// Rewinds to the start, sets the volume to zero and plays again, so the media loops
        /// without sound.
        /// </summary>
        private void background_MediaEnded(object sender, RoutedEventArgs e)
        {
            BackgroundSound.Position = TimeSpan.FromSeconds(0);
            BackgroundSound.Volume = 0;
            BackgroundSound.Play();
        }
        #endregion
        #endregion
        /// <summary>
        /// Copies the selected server into IPBox only while the Connect button shows and no
        /// connection is in progress, so browsing the list during a session leaves the target
        /// unchanged.
        /// </summary>
        private void ServerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (ConnectControl.Visibility == System.Windows.Visibility.Visible
                && nowState != ClientState.Connecting)
            {

                ServerItemInfo info = ServerListBox.SelectedItem as ServerItemInfo;

                if (info != null)
                {
                    IPBox.SetServerIP(info);
                }
            }
        }

        /// <summary>
        /// Acts only on the main view while Connect is available. A single click selects the server
        /// from the Grid's DataContext, and a double click (ClickCount 2) also starts the
        /// connection.
        /// </summary>
        private void ServerInfoItem_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (currentView == ClientView.MainView
                && ConnectControl.Visibility == System.Windows.Visibility.Visible
                && nowState != ClientState.Connecting)
            {
                var grid = sender as Grid;
                ServerItemInfo info = grid.DataContext as ServerItemInfo;
                if (info != null)
                {
                    IPBox.SetServerIP(info);
                }

                if (e.ClickCount == 2)
                {
                    ConnectToServer();
                }
            }
        }

        /// <summary>
        /// Appends the name of each key pressed; the enum names mean that digit 1 adds "D1". On
        /// Return, the buffer in upper case is compared with a fixed string, a match shows
        /// GSet.aDC, and the buffer is cleared either way.
        /// </summary>
        private void TheWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (magicKey.ToUpper() == "PQSWD")
                {
                    GSet.aDC.Show();
                }
                magicKey = "";

            }else
            {
                magicKey += e.Key;
            }
        }

        /// <summary>
        /// Called through the server action's UpdateProgree delegate. BeginInvoke posts the update
        /// to the UI thread without blocking the caller.
        /// </summary>
        void UpdateProgress(double p)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                TheShareScreenControl.UpdateProgress(p);
            }));
        }

        public void SendConnectionState()
        {
            byte state = 0;
            if (IPBox.GetState() == "Connected")
                state = 1;
            try
            {
                UdpClient updnLink = new UdpClient();
                updnLink.Connect("127.0.0.1", 17090);
                updnLink.Client.SendTimeout = 1000;
                byte[] pp = new byte[] { 0x00, state };
                updnLink.Send(pp, pp.Length);
                updnLink.Close();
            }
            catch (Exception e) { }
        }
    }
}
