using System;
using System.Runtime.InteropServices;

namespace AirScreenPCClient
{
    /// <summary>
    /// Mutes the PC's sound while the screen is shared full screen and brings it back after.
    /// The system mute command toggles, so the helper remembers whether it muted.
    /// </summary>
    class AudioFrameHelper
    {
        private const int WM_APPCOMMAND = 0x0319;
        private const int APPCOMMAND_VOLUME_MUTE = 8;

        private static bool muted = false;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageW(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void Mute(IntPtr hwnd)
        {
            if (!muted)
            {
                ToggleMute(hwnd);
                muted = true;
            }
        }

        public static void UnMute(IntPtr hwnd)
        {
            if (muted)
            {
                ToggleMute(hwnd);
                muted = false;
            }
        }

        private static void ToggleMute(IntPtr hwnd)
        {
            SendMessageW(hwnd, WM_APPCOMMAND, hwnd, new IntPtr(APPCOMMAND_VOLUME_MUTE << 16));
        }
    }
}
