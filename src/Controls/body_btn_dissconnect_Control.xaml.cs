using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class body_btn_dissconnect_Control : UserControl
    {
        public body_btn_dissconnect_Control()
        {
            // Hover and press storyboards fire from XAML triggers; the window handles the click.
            InitializeComponent();
        }

    }
}
