/*
 * A user control with no code beyond loading the content declared in its markup.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class btn_setupControl : UserControl
    {
        public btn_setupControl()
        {
            InitializeComponent();
        }

    }
}
