namespace AirScreenPCClient
{
    /// <summary>
    /// Window message numbers handled in AirScreenClient.WndProc.
    /// </summary>
    class win32
    {
        public const int WM_COPYDATA = 0x004A;
    }
}
