/*
 * Code-behind for a WPF user control with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            // Loads its XAML markup.
            this.InitializeComponent();
        }
    }
}
