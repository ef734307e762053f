/*
 * A user control with no behaviour of its own; its constructor just loads the content defined in
 * its markup.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class editDeviceName_btn_Control : UserControl
    {
        public editDeviceName_btn_Control()
        {
            InitializeComponent();
        }

    }
}
