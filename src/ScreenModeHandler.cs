namespace AirScreenPCClient
{
    /// <summary>
    /// Raised by AirScreenServerAction when the receiver switches between full screen and thumbnail.
    /// </summary>
    public delegate void ScreenModeHandler();
}
