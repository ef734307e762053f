/*
 * The code-behind only runs InitializeComponent to build the XAML-defined layout and adds nothing
 * else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AirScreenPCClient.Controls
{
    public partial class textbox_btn_selet_Control : UserControl
    {
        public textbox_btn_selet_Control()
        {
            InitializeComponent();
        }
    }
}
