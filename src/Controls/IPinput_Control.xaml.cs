/*
 * Lets the user pick or type a server and shows the connection state. A server set through
 * SetServerIP(ServerItemInfo) is remembered until a key press or SetServerIP(string) clears it.
 * While it is remembered, GetServerIP and GetServerPinCode read from it. Otherwise GetServerIP
 * tries an IP found in the text, then a single case-insensitive name match in the listener's
 * server list, then the raw text. SetState switches the visual state and which of four labels is
 * visible.
 */
using AirScreenPCClient.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace AirScreenPCClient.Controls
{
    public partial class IPinput_Control : UserControl
    {
        /// <summary>
        /// Stores the last string passed to SetState, even one that matches no branch there;
        /// GetState returns it.
        /// </summary>
        private string curState = "";
        private ServerItemInfo currentSelectedServer;

        public IPinput_Control()
        {
            InitializeComponent();
            this.SetState("Disconnected");
        }

        public string GetServerIP()
        {
            // Writes the trimmed text back into the box, so the user sees the same value that is
            // matched.
            textBox.Text = textBox.Text.Trim();
            if (currentSelectedServer != null)
                return currentSelectedServer.Info1;
            else
            {
                String matchIp= UHelper.MatchIPAddress(textBox.Text);
                // Treats both null and an empty string as "no IP found in the text".
                if (matchIp != null && matchIp != "")
                {
                    return matchIp;
                }
                // Compares names through ToUpper, so typing "office" matches a server named
                // "Office".
                IEnumerable<ServerItemInfo> fd = AirScreenServerListener.Inst.ServerItemInfoList.Where(item => item.Name.ToUpper() == textBox.Text.ToUpper());
                // Two or more matches are reported as ambiguous; zero falls through to returning
                // the raw text.
                if (fd.Count() == 1)
                {
                    return fd.First().Info1;
                }
                else if (fd.Count() >= 2)
                {                    
                    // Shows a message box to the user and returns null, so the caller gets no
                    // address.
                    MessageBox.Show("The server name is ambiguous");
                    return null;
                }
                else
                {
                    // Empty text gives null; any other unmatched text is returned as typed.
                    if (textBox.Text != "")
                        return textBox.Text;
                    return null;
                }
            }            
        }

        public void SetServerIP(String serverIp)
        {
            textBox.Text = serverIp;
            // Clearing the selection makes GetServerIP resolve the typed string instead of a
            // previously chosen server.
            currentSelectedServer = null;
        }

        public void SetServerIP(ServerItemInfo serverItemInfo)
        {
            currentSelectedServer = serverItemInfo;
            // The box shows the name, but GetServerIP returns this server's Info1 until a key
            // press clears the selection.
            textBox.Text = serverItemInfo.Name;
        }

        public void SetState(String state)
        {
            this.curState = state;
            // An unrecognized state string leaves the visual state and labels unchanged.
            if (state == "Disconnected")
            {
                VisualStateManager.GoToState(this, "Disconnected", true);
                this.textBlock_disconnected.Visibility = Visibility.Visible;
                this.textBlock_connected.Visibility = Visibility.Hidden;
                this.textBlock_Error.Visibility = Visibility.Hidden;
                this.textBlock_Disabled.Visibility = Visibility.Hidden;
            }
            else if (state == "Connected")
            {
                VisualStateManager.GoToState(this, "Connected", true);
                this.textBlock_disconnected.Visibility = Visibility.Hidden;
                this.textBlock_connected.Visibility = Visibility.Visible;
                this.textBlock_Error.Visibility = Visibility.Hidden;
                this.textBlock_Disabled.Visibility = Visibility.Hidden;
            }
            else if (state == "Error")
            {
                VisualStateManager.GoToState(this, "Error", true);
                this.textBlock_disconnected.Visibility = Visibility.Hidden;
                this.textBlock_connected.Visibility = Visibility.Hidden;
                this.textBlock_Error.Visibility = Visibility.Visible;
                this.textBlock_Disabled.Visibility = Visibility.Hidden;
            }
            else if (state == "Disabled")
            {
                VisualStateManager.GoToState(this, "Disabled", true);
                this.textBlock_disconnected.Visibility = Visibility.Hidden;
                this.textBlock_connected.Visibility = Visibility.Hidden;
                this.textBlock_Error.Visibility = Visibility.Hidden;
                this.textBlock_Disabled.Visibility = Visibility.Visible;
            }
        }

        public String GetState()
        {
            return this.curState;
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key press drops the selection, even one that does not change the text.
            this.currentSelectedServer = null;           
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        public String GetServerPinCode()
        {
            // Only a selected server carries a PIN; a typed address or name gives an empty string.
            if (this.currentSelectedServer != null)
            {
                return this.currentSelectedServer.PinCode;
            }
            return "";            
        }
    }
}
