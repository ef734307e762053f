/*
 * Drives the Wi-Fi interfaces through a managed wrapper of the native Wi-Fi API. It lists visible
 * access points whose SSID contains a configured text, connects to one or disconnects. It can also
 * write a WPA2 profile from configuration and wait for a usable IPv4 address. ApInfo carries one
 * scan entry. If the WlanClient can't be created, the error is logged and wlanClient stays null;
 * methods that use it then return at once with an empty list, false or true.
 */
using NativeWifi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;

namespace AirScreenPCClient
{
    class ApInfo
    {
        /// <summary>
        /// State is the literal text "Avaliable" or "Connected". Rssi comes from the scan, or from
        /// the interface once connected, and GateWay stays empty unless the entry is connected.
        /// </summary>
        public string Ssid;
        public string State;
        public int Rssi;
        public string GateWay;
        public ApInfo(string ssid, string state, int rssi, string gateway = "")
        {
            this.Ssid = ssid;
            this.State = state;
            this.Rssi = rssi;
            this.GateWay = gateway;
        }
    }

    internal class NativeWifiHelper
    {
        private WlanClient wlanClient;
        private WlanClient.WlanInterface usingInterface;

        /// <summary>
        /// {0} takes the SSID and {1} the passphrase, both XML-escaped by the caller. Any literal
        /// brace added here must be doubled for string.Format. ConnectAPByConfig connects with the
        /// profile name set here, and RemoveAPConfig deletes that name.
        /// </summary>
        private String profileXMLWPATemplate = @"<?xml version=""1.0"" encoding=""US-ASCII""?> 
            <WLANProfile xmlns=""http://www.microsoft.com/networking/WLAN/profile/v1""> 
                <name>PQ_AIRSCREEN_INTERNAL</name> 
                <SSIDConfig> 
                    <SSID>
                        <name>{0}</name>
                    </SSID>
                </SSIDConfig>
                <connectionType>ESS</connectionType>
                <connectionMode>manual</connectionMode>
                <autoSwitch>false</autoSwitch>
                <MSM>
                    <security>
                        <authEncryption>
                            <authentication>WPA2PSK</authentication>
                            <encryption>AES</encryption>
                            <useOneX>false</useOneX>
                        </authEncryption>
			            <sharedKey>
				            <keyType>passPhrase</keyType>
				            <protected>false</protected>
				            <keyMaterial>{1}</keyMaterial>
			            </sharedKey> 
                    </security>
                </MSM>
            </WLANProfile>";

        public NativeWifiHelper()
        {
            try
            {
                wlanClient = new WlanClient();
            }
            catch(Exception e) 
            {
                GSet.aDC.LogData("NativeWifiHelper", e.Message);

                wlanClient = null;
            }
        }

        public ApInfo[] GetAirScreenApList()
        {
            if(wlanClient == null)
            {
                return new ApInfo[0];
            }

            List<ApInfo> ssidList = new List<ApInfo>();

            foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
            {
                try
                {
                    foreach (var item in wlanInterface.GetNetworkBssList())
                    {
                        // SSID is a fixed-size byte array, so only SSIDLength bytes are decoded;
                        // ASCII turns bytes above 127 into '?'.
                        String ssid = System.Text.Encoding.ASCII.GetString(item.dot11Ssid.SSID, 0, (int)item.dot11Ssid.SSIDLength);

                        // This is a substring test, and the scan has one entry per BSS, so one
                        // SSID can appear several times.
                        if (ssid.Contains(AirScreenGlobalParameters.xmlAirScreenApSsid))
                        {
                            ssidList.Add(new ApInfo(ssid, "Avaliable", item.rssi));
                        }

                    }

                    if (wlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                    {
                        if (wlanInterface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected)
                        {
                            // Compares the current profile name with the SSID text, so entries are
                            // marked connected only when the profile is named after the SSID.
                            var foundList = ssidList.FindAll(item => item.Ssid == wlanInterface.CurrentConnection.profileName);

                            foreach (var item in foundList)
                            {
                                item.State = "Connected";
                                item.Rssi = wlanInterface.RSSI;
                                // Each matched entry runs GetGateway again, which pings the
                                // gateways once more per entry.
                                item.GateWay = NativeHelper.GetGateway();
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one interface is logged, and the entries gathered so far are
                    // kept.
                    GSet.aDC.LogData("GetAirScreenApList", e.Message);
                }

            }

             // RSSI is in dBm, so descending order puts stronger signals first: -40 comes before
             // -70.
             return ssidList.OrderByDescending(item => item.Rssi).ToArray();
        }

        /// <summary>
        /// Does nothing until ConnectAPByConfig has picked an interface. A failed delete, such as
        /// for a missing profile, is ignored.
        /// </summary>
        public void RemoveAPConfig()
        {
            if(usingInterface == null)
            {
                return;
            }

            try
            {
                usingInterface.DeleteProfile("PQ_AIRSCREEN_INTERNAL");
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns false only when ConnectSynchronously reports failure. Every other path returns
        /// true: no SSID configured, no client or interface, already connected without force mode,
        /// an IPv4 address found, the address wait running out, or an exception.
        /// </summary>
        public bool ConnectAPByConfig()
        {
            if (AirScreenGlobalParameters.xmlUSBModeAPSSID != "")
            {
                if(wlanClient == null)
                {
                    return true;
                }

                if (wlanClient.Interfaces.Length > 0)
                {
                    // Only the first interface is used, and it is remembered for RemoveAPConfig.
                    usingInterface = wlanClient.Interfaces[0];

                    String profileXml = string.Format(profileXMLWPATemplate,
                        System.Security.SecurityElement.Escape(AirScreenGlobalParameters.xmlUSBModeAPSSID),
                        System.Security.SecurityElement.Escape(AirScreenGlobalParameters.xmlUSBModeAPPassword));

                    try
                    {
                        // With force mode off, an existing connection is kept and no profile is
                        // written.
                        if (usingInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                        {
                            if (AirScreenGlobalParameters.xmlUSBModeForceMode == true)
                            {
                                usingInterface.Disconnect();
                            }
                            else
                            {
                                return true;
                            }
                        }


                        // Written for all users, overwriting any profile with the same name.
                        usingInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true);
                        AirScreenGlobalParameters.ShowHintText("Connecting to Wireless Network \""
                               + AirScreenGlobalParameters.xmlUSBModeAPSSID + "\"", 10);
                        
                        
                        // Waits up to 10 * 1000 ms = 10 s for the connection through the profile.
                        bool result = usingInterface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Infrastructure, "PQ_AIRSCREEN_INTERNAL", 10 * 1000);

                        if (result == false)
                        {
                            AirScreenGlobalParameters.CloseHintText();

                            return false;
                        }

                        int tryGetIPTimes = 5;

                        // The post-decrement runs the body for 5, 4, 3, 2 and 1: five checks one
                        // second apart, about 5 s in all. A usable address adds a 2 s wait before
                        // returning.
                        while (tryGetIPTimes-- > 0)
                        {
                            
                            foreach (UnicastIPAddressInformation ip in usingInterface.NetworkInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == AddressFamily.InterNetwork) // ipv4  
                                {
                                    string ipaddress = ip.Address.ToString();

                                    // Only the first three characters are compared, so any address
                                    // starting with 169 is skipped.
                                    if (ipaddress.Substring(0, 3) != "169") // 169.x.x.x mean the ipaddress is not avaliable
                                    {
                                        Thread.Sleep(2000); // wait the network stable
                                        AirScreenGlobalParameters.CloseHintText();
                                        return true;
                                    }
                                }
                            }

                            Thread.Sleep(1000);
                        }

                        // Reached when no usable address appeared; the hint closes and the method
                        // still returns true.
                        AirScreenGlobalParameters.CloseHintText();
                        

                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Issues an asynchronous Connect for every matching entry on every interface, without
        /// waiting for any result. DiscoveryUnsecure connects without a stored profile or security
        /// settings.
        /// </summary>
        public void ConnectAirScreenAp(String ssid)
        {
            if(wlanClient == null)
            {
                return;
            }

            foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
            {
                foreach (var item in wlanInterface.GetNetworkBssList())
                {
                    String foundSsid = System.Text.Encoding.ASCII.GetString(item.dot11Ssid.SSID, 0, (int)item.dot11Ssid.SSIDLength);


                    if (foundSsid.Contains(ssid))
                    {
                        Wlan.Dot11Ssid tagDot11 = item.dot11Ssid;

                        wlanInterface.Connect(Wlan.WlanConnectionMode.DiscoveryUnsecure, Wlan.Dot11BssType.Infrastructure, tagDot11, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Connects only the first matching entry, waits up to 1000 ms and returns that outcome;
        /// returns false when nothing matches.
        /// </summary>
        public bool ConnectAirScreenApSync(String ssid)
        {
            if(wlanClient == null)
            {
                return false;
            }

            foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
            {
                foreach (var item in wlanInterface.GetNetworkBssList())
                {
                    String foundSsid = System.Text.Encoding.ASCII.GetString(item.dot11Ssid.SSID, 0, (int)item.dot11Ssid.SSIDLength);

                    
                    if (foundSsid.Contains(ssid))
                    {
                        Wlan.Dot11Ssid tagDot11 = item.dot11Ssid;

                        return wlanInterface.ConnectSynchronously(Wlan.WlanConnectionMode.DiscoveryUnsecure, Wlan.Dot11BssType.Infrastructure, tagDot11, 0, 1000);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the first entry, in scan order, whose SSID contains the configured text. A true
        /// result means Connect was issued, not that the link is up.
        /// </summary>
        public bool ConnectAirScreenApRandom()
        {
            if(wlanClient == null)
            {
                return false;
            }

            foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
            {
                foreach (var item in wlanInterface.GetNetworkBssList())
                {
                    String foundSsid = System.Text.Encoding.ASCII.GetString(item.dot11Ssid.SSID, 0, (int)item.dot11Ssid.SSIDLength);


                    if (foundSsid.Contains(AirScreenGlobalParameters.xmlAirScreenApSsid))
                    {
                        Wlan.Dot11Ssid tagDot11 = item.dot11Ssid;
                        wlanInterface.Connect(Wlan.WlanConnectionMode.DiscoveryUnsecure, Wlan.Dot11BssType.Infrastructure, tagDot11, 0);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Disconnects every interface, not only the one used by ConnectAPByConfig.
        /// </summary>
        public void DisconnectNetwork()
        {
            if(wlanClient == null)
            {
                return;
            }

            foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
            {
                wlanInterface.Disconnect();
            }
        }
    }
}
