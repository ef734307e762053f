namespace AirScreenPCClient
{
    /// <summary>
    /// Cursor position shared with the receiver. App only holds a field of it.
    /// </summary>
    class ClientCursorPosition
    {
    }
}
