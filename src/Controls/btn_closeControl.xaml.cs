using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class btn_closeControl : UserControl
    {
        public btn_closeControl()
        {
            // Hover and press storyboards fire from XAML triggers; the window handles the click.
            InitializeComponent();
        }

    }
}
