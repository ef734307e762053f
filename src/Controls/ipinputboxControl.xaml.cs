/*
 * Keeps a server IP address as the raw text of a text box; SetServerIp and GetServerIp write and
 * read that text unchanged, with no format check.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace AirScreenPCClient.Controls
{
    public partial class ipinputboxControl : UserControl
    {
        public ipinputboxControl()
        {
            InitializeComponent();
        }
        public void SetServerIp(string ip)
        {
            this.textBox.Text = ip;
        }

        public string GetServerIp()
        {
            return textBox.Text;
        }
    }
}
