/*
 * The code-behind only loads the XAML-defined layout through InitializeComponent and adds no logic
 * or state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;



namespace AirScreenPCClient.Controls
{
    public partial class textbox_btn_eyeControl : UserControl
    {
        public textbox_btn_eyeControl()
        {
          InitializeComponent();
        }
    }
}
