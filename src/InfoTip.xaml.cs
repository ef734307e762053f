using System;
using System.Windows;
using System.Windows.Threading;

namespace AirScreenPCClient
{
    /// <summary>
    /// Small modal dialog with a title and a message. The caller fills tbTitle and tbText.
    /// </summary>
    public partial class InfoTip : Window
    {
        public InfoTip()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows text in the dialog from any thread. On the UI thread it returns when the dialog
        /// is closed; from another thread the dialog is posted to the UI thread and this returns
        /// at once.
        /// </summary>
        public static void Show(string text)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                InfoTip infoTip = new InfoTip();
                infoTip.tbText.Text = text;
                infoTip.ShowDialog();
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => Show(text)));
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
