using System;
using System.Runtime.InteropServices;

namespace AirScreenPCClient
{
    /// <summary>
    /// user32 calls that let a second copy of the client find and wake the running one.
    /// </summary>
    class Win32Helper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", EntryPoint = "SendNotifyMessageW")]
        private static extern bool SendNotifyMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Handles are widened to pointer size, so 0xffff reaches user32 as HWND_BROADCAST on x64 too.
        /// </summary>
        public static bool SendNotifyMessage(int hWnd, int msg, int wParam, int lParam)
        {
            return SendNotifyMessage(new IntPtr(hWnd), msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
