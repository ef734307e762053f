/*
 * A user control whose constructor only builds the visual content declared in its markup.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class btn_setupControl_on : UserControl
    {
        public btn_setupControl_on()
        {
            InitializeComponent();
        }

    }
}
