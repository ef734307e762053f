/*
 * Switches a status display among four panels (disconnected, connected, disabled, error). Each Set
 * method shows exactly one panel and collapses the other three, so the most recent call alone
 * decides what is visible. Collapsed panels take no layout space, and since these are WPF
 * elements, callers must run the methods on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AirScreenPCClient.Controls
{
    public partial class search_stateControl :UserControl
    {
        public search_stateControl()
        {        
            InitializeComponent();
        }

        /// <summary>
        /// The server name and IP are written to the connected panel's text fields before that
        /// panel is shown. They stay set after later state changes.
        /// </summary>
        public void SetConnectState(string serverName,string serverIp)
        {
            ServerName.Text = serverName;
            ServerIp.Text = serverIp;
            disconnected_grid.Visibility = Visibility.Collapsed;
            connected_grid.Visibility = Visibility.Visible;
            disable_grid.Visibility = Visibility.Collapsed;
            error_grid.Visibility = Visibility.Collapsed;
        }

        public void SetDisconnectState()
        {
            disconnected_grid.Visibility = Visibility.Visible;
            connected_grid.Visibility = Visibility.Collapsed;
            disable_grid.Visibility = Visibility.Collapsed;
            error_grid.Visibility = Visibility.Collapsed;
        }

        public void SetDisableState()
        {
            disconnected_grid.Visibility = Visibility.Collapsed;
            connected_grid.Visibility = Visibility.Collapsed;
            disable_grid.Visibility = Visibility.Visible;
            error_grid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The error panel carries no message. Callers wanting details must show them somewhere
        /// else.
        /// </summary>
        public void SetErrorState()
        {
            disconnected_grid.Visibility = Visibility.Collapsed;
            connected_grid.Visibility = Visibility.Collapsed;
            disable_grid.Visibility = Visibility.Collapsed;
            error_grid.Visibility = Visibility.Visible;
        }
    }
}
