using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
namespace AirScreenPCClient.Controls
{
    public partial class passwordControl : UserControl
    {
        public passwordControl()
        {
            InitializeComponent();
        }

        public void SetPassword(string password)
        {
            this.PasswdBox.Password = password;
        }
        /// <summary>
        /// If the text field holds anything, it is copied back into the password box, so a reveal
        /// in progress still returns the typed value; the text field keeps it for the next switch.
        /// </summary>
        public string GetPassword()
        {
            if (PasswdText.Text != "")
            {
                PasswdBox.Password = PasswdText.Text;
            }
            return PasswdBox.Password;
        }

        private void EyeControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Visibility of the plain text field is the only state flag; the password is moved
            // between the two fields on each switch so just one holds it.
            if (this.PasswdText.Visibility == Visibility.Hidden)
            {
                PasswdBox.Visibility = Visibility.Hidden;
                PasswdText.Visibility = Visibility.Visible;
                PasswdText.Text = PasswdBox.Password;
            }
            else
            {
                PasswdBox.Visibility = Visibility.Visible;
                PasswdText.Visibility = Visibility.Hidden;
                PasswdBox.Password = PasswdText.Text;
                PasswdText.Text = "";
            }
        }
    }
}
