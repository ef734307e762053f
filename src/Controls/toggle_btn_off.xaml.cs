/*
 * Code-behind for a WPF user control defined entirely by its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    /// <summary>
    /// toggle_btn_off.xaml 的交互逻辑
    /// </summary>
    public partial class toggle_btn_off : UserControl
    {
        public toggle_btn_off()
        {
            // Builds the elements declared in XAML.
            this.InitializeComponent();
        }
    }
}
