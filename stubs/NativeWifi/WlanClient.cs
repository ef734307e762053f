// Stand-in for the WLAN library NativeWifiHelper imports (namespace NativeWifi). WLAN hardware is a device, so
// this client reports no interfaces and the app runs its no-interface paths.
using System;
using System.Net.NetworkInformation;

namespace NativeWifi
{
    /// <summary>
    /// WLAN client with no interfaces.
    /// </summary>
    public class WlanClient
    {
        private readonly WlanInterface[] interfaces = new WlanInterface[0];

        public WlanInterface[] Interfaces
        {
            get { return interfaces; }
        }

        /// <summary>
        /// One WLAN interface. None is ever created, so its members are not reached.
        /// </summary>
        public class WlanInterface
        {
            private WlanInterface()
            {
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { throw new NotSupportedException(); }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { throw new NotSupportedException(); }
            }

            public int RSSI
            {
                get { throw new NotSupportedException(); }
            }

            public NetworkInterface NetworkInterface
            {
                get { throw new NotSupportedException(); }
            }

            public Wlan.WlanBssEntry[] GetNetworkBssList()
            {
                throw new NotSupportedException();
            }

            public void DeleteProfile(string profileName)
            {
                throw new NotSupportedException();
            }

            public void Disconnect()
            {
                throw new NotSupportedException();
            }

            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                throw new NotSupportedException();
            }

            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                throw new NotSupportedException();
            }

            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, Wlan.Dot11Ssid ssid, Wlan.WlanConnectionFlags flags, int connectTimeout)
            {
                throw new NotSupportedException();
            }

            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, Wlan.Dot11Ssid ssid, Wlan.WlanConnectionFlags flags)
            {
                throw new NotSupportedException();
            }
        }
    }
}
