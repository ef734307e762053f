/*
 * The constructor only loads the XAML-defined layout via InitializeComponent. No toggle logic
 * lives here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AirScreenPCClient.Controls
{
    public partial class toggle_btn : UserControl
    {
        public toggle_btn()
        {
            InitializeComponent();
        }
    }
}
