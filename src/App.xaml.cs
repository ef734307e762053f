/*
 * Lets only one copy of the client run at a time, unless the debug-window setting is on. At
 * startup it routes unhandled exceptions to a message box and loads ./ClientConfig.xml. It then
 * looks for other processes with the same name. If it finds one, this copy broadcasts a message
 * and kills itself.
 */
using System;
using System.Windows;
namespace AirScreenPCClient
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        internal App Curr { get; private set; }

        /// <summary>
        /// Passing this handle to SendNotifyMessage delivers the message to every top-level window,
        /// so the running instance receives it too.
        /// </summary>
        private const int HWND_BROADCAST = 0xffff;
        internal ClientCursorPosition clientCusorPosition = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            Curr = this;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            UHelper.LoadConfigureXML("./ClientConfig.xml");
            System.Diagnostics.Process _this = System.Diagnostics.Process.GetCurrentProcess();
            // Looking up processes by name also returns this process, so the loop skips its own
            // Id.
            System.Diagnostics.Process[] thisProcessName = System.Diagnostics.Process.GetProcessesByName(_this.ProcessName);
            foreach (System.Diagnostics.Process thisProcess in thisProcessName)
            {
                if (thisProcess.Id != _this.Id && !AirScreenGlobalParameters.xmlDebugWindow)
                {
                    Win32Helper.FindWindow("", _this.ProcessName);
                    Win32Helper.SendNotifyMessage(HWND_BROADCAST, AirScreenGlobalParameters.msg, 0, 0);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    return;
                }
            }
            base.OnStartup(e);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This only shows the exception text; the runtime still ends the process after this
            // event.
            MessageBox.Show(e.ExceptionObject.ToString());
        }
    }
}
