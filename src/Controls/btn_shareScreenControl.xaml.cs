/*
 * Toggles between "Share" and "Unshare" visual states on each click, plays the "Blank" storyboard
 * resource on load, accepts dropped files for sending, and draws a progress bar. Dropped files are
 * read into FileWrapper objects that get consecutive ids from a shared counter. They are then put
 * on a shared queue under its lock, and Monitor.Pulse wakes one thread waiting on that queue.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using AirScreenPCClient;
using System.Threading;

namespace AirScreenPCClient.Controls
{
    public partial class btn_shareScreenControl : UserControl
    {
        #region member variable

        Storyboard sb ;

        /// <summary>
        /// Set to true only in sb_Completed; until then a click rewinds and stops the storyboard
        /// first.
        /// </summary>
        bool isLoaded = false;

        /// <summary>
        /// False means the next click goes to "Share"; it is flipped after every click.
        /// </summary>
        public bool isShare = false;

        #endregion


        #region construction function

        public btn_shareScreenControl()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(btn_shareScreenControl_Loaded);
        }

        #endregion

        #region Click

        public void goClick(object sender, MouseButtonEventArgs e)
        {
            // While the Blank storyboard has not completed, a click rewinds it to zero and stops
            // it before changing state.
            if (!isLoaded)
            {
                sb.Seek(TimeSpan.FromSeconds(0));
                sb.Stop();
            }

            if (isShare)
            {
                VisualStateManager.GoToState(this, "Unshare", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Share", true);
            }

            isShare = !isShare;
        }

        #endregion

        #region event

        public void btn_shareScreenControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; each run stops an unfinished storyboard, fetches the
            // resource again, subscribes Completed again and restarts it.
            if (sb != null && !isLoaded)
            {
                sb.Seek(TimeSpan.FromSeconds(0));
                sb.Stop();
            }

            sb = this.Resources["Blank"] as Storyboard;
            sb.Completed += new EventHandler(sb_Completed);
            sb.Begin();
        }

        void sb_Completed(object sender, EventArgs e)
        {
            isLoaded = true;
        }

      

        private void LayoutRoot_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileArray = (string[])e.Data.GetData(DataFormats.FileDrop);
                List<FileWrapper> fileList = new List<FileWrapper>();

                foreach (string file in fileArray)
                {
                    if (File.Exists(file))
                    {
                        FileInfo info = new FileInfo(file);
                        // 16777216 is 16 × 1024 × 1024; empty and larger files are skipped without
                        // notice.
                        if (info.Length != 0 && info.Length <= 16777216)//16M
                        {
                            // Post-increment gives this file the counter's current value and
                            // advances it once per accepted file.
                            FileWrapper fw = new FileWrapper
                                (AirScreenGlobalParameters.fileId++, (Int32)info.Length, info.Name);
                         
                            fw.ReadData(info.FullName);
                            fileList.Add(fw);
                        }
                    }
                }
                if (fileList.Count > 0)
                {
                    // The whole batch is enqueued under one lock, and Pulse is called while the
                    // lock is held, as Monitor requires.
                    lock (AirScreenGlobalParameters.fileQueue)
                    {
                        foreach (FileWrapper fw in fileList)
                        {
                            AirScreenGlobalParameters.fileQueue.Enqueue(fw);
                        }
                        Monitor.Pulse(AirScreenGlobalParameters.fileQueue);
                    }
                }
                Console.WriteLine(fileArray[0]);
            }
        }

        #endregion


        #region public method

        public void UpdateProgress(double p)
        {
            // For example, p = 0.25 gives a red bar 75 wide; 0, 1 or any value outside that range
            // restores full width with a transparent fill.
            if (0 < p && p < 1)
            {
                rectangle_bg.Width = 300 * p;
                rectangle_bg.Fill = Brushes.Red;
            }
            else
            {
                rectangle_bg.Width = 300;
                rectangle_bg.Fill = Brushes.Transparent;
            }
        }

        #endregion
    }
}
