namespace AirScreenPCClient
{
    /// <summary>
    /// The layouts of the main window that AirScreenClient.SwitchView moves between.
    /// </summary>
    public enum ClientView
    {
        MainView,
        SearchView,
        SettingsView,
    }
}
