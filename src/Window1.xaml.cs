/*
 * Checks the PIN typed by the user against the code passed to the constructor, and sets
 * DialogResult to close a modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;

namespace AirScreenPCClient
{
    /// <summary>
    /// Window1.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {
        string PinCode;
        public Window1(string pincode)
        {
            PinCode = pincode;
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The comparison is exact and case-sensitive.
            if (tbPin.Text == PinCode)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }
    }
}
