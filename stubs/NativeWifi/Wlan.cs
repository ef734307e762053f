// Stand-in for the WLAN library NativeWifiHelper imports: the enums and structs it names, with the values of
// the Windows WLAN API.
namespace NativeWifi
{
    /// <summary>
    /// WLAN types used by WlanClient.
    /// </summary>
    public static class Wlan
    {
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        public enum WlanProfileFlags
        {
            AllUser = 0,
            GroupPolicy = 1,
            User = 2
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
            TemporaryProfile = 1,
            DiscoverySecure = 2,
            DiscoveryUnsecure = 3,
            Auto = 4
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        [System.Flags]
        public enum WlanConnectionFlags
        {
            HiddenNetwork = 1,
            AdhocJoinOnly = 2,
            IgnorePrivacyBit = 4,
            EapolPassthrough = 8
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public int rssi;
        }

        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public string profileName;
        }
    }
}
