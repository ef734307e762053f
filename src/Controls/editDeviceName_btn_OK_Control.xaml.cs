/*
 * A user control with no behaviour of its own; the constructor only loads the content its markup
 * declares.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class editDeviceName_btn_OK_Control : UserControl
    {
        public editDeviceName_btn_OK_Control()
        {
            InitializeComponent();
        }

    }
}
