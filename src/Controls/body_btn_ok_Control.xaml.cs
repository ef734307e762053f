using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class body_btn_ok_Control : UserControl
    {
        public body_btn_ok_Control()
        {
            // Hover and press storyboards fire from XAML triggers; the parent handles the click.
            InitializeComponent();
        }

    }
}
