using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AirScreenPCClient
{
    /// <summary>
    /// Keeps the latest log lines of every thread and lists them in a window on demand (the
    /// PQSWD key sequence, or xmlDebugWindow at start). The constructor opens no window, since
    /// GSet makes it on whichever thread first reads it.
    /// </summary>
    class AirScreenDebugCenter
    {
        private const int MaxLines = 1000;

        private List<string> lines = new List<string>();
        private int quickSyncMode = -1;

        public void LogData(string tag, string text)
        {
            lock (lines)
            {
                lines.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " [" + tag + "] " + text);
                if (lines.Count > MaxLines)
                {
                    lines.RemoveAt(0);
                }
            }
        }

        public void SetQuickSyncMode(int mode)
        {
            quickSyncMode = mode;
        }

        /// <summary>
        /// Runs on the UI thread and lists the lines kept so far.
        /// </summary>
        public void Show()
        {
            ListBox listBox = new ListBox();
            lock (lines)
            {
                listBox.ItemsSource = lines.ToArray();
            }
            Window window = new Window();
            window.Title = "Debug Center - QuickSync mode " + quickSyncMode;
            window.Width = 640;
            window.Height = 480;
            window.Content = listBox;
            window.Show();
        }
    }
}
