/*
 * Code-behind for a WPF user control whose look is set in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    /// <summary>
    /// toggle_btn_on.xaml 的交互逻辑
    /// </summary>
    public partial class toggle_btn_on : UserControl
    {
        public toggle_btn_on()
        {
            // Loads the XAML markup.
            this.InitializeComponent();
        }
    }
}
