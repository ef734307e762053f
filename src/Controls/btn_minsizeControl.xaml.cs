/*
 * A user control with no logic of its own; constructing it only loads its markup-defined content.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class btn_minsizeControl : UserControl
    {
        public btn_minsizeControl()
        {
            InitializeComponent();
        }

    }
}
