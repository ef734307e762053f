using System;
using System.Windows;
using System.Windows.Controls;

namespace AirScreenPCClient
{
    /// <summary>
    /// ProcessHintWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessHintWindow : Window
    {
        private System.Windows.Threading.DispatcherTimer dt;
        private int timeLeft;
        private string hintText;
        public ProcessHintWindow(string hint, int waitTime)
        {
            InitializeComponent();
            timeLeft = waitTime;
            hintText = hint;
        }
        public void CloseHintWindow()
        {
            // The timer is only created in the Loaded handler, so before the window has loaded
            // there is none to stop.
            if (dt != null)
                dt.Stop();
            this.Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            dt = new System.Windows.Threading.DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += dt_Tick;
            dt.Start();
        }

        void dt_Tick(object sender, EventArgs e)
        {
            // The label is first written on the first tick, one second after load, and shows the
            // value before it is decremented.
            hint.Text = hintText + " --- " + timeLeft + "s";
            // The count stops at zero and keeps showing "0s" until the window is closed.
            if(timeLeft>0)
            {
                timeLeft--;
            }
        }
    }
}
