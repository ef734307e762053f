namespace AirScreenPCClient
{
    /// <summary>
    /// Connection state shown by the state row and the IP box (AirScreenClient.SwitchState).
    /// </summary>
    public enum ClientState
    {
        Disconnected,
        Connected,
        Connecting,
        Error,
        Disabled,
    }
}
