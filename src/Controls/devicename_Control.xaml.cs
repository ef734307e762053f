/*
 * Shows a device name in a text box, read and written through GetName and SetName, and switches
 * the control between Lock and Unlock visual states on each mouse click.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace AirScreenPCClient.Controls
{
    public partial class deviceName_Control : UserControl
    {
        private bool isLock = false;
        public deviceName_Control()
        {
            InitializeComponent();
        }

        private void goClick(object sender, MouseButtonEventArgs e)
        {
            // The state is picked from the flag before it flips: the first click (flag false) goes
            // to Unlock, the next to Lock, and so on.
            if (isLock)
            {
                VisualStateManager.GoToState(this, "Lock", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Unlock", true);
            }
            isLock = !isLock;
        }
        public string GetName()
        {
            return textBox.Text;
        }
        public void SetName(string name)
        {
            textBox.Text = name;

        }
    }
}
