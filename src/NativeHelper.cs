/*
 * Finds a gateway address that answers a ping, scanning interfaces in the order the system lists
 * them.
 */
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;

namespace AirScreenPCClient
{
    internal class NativeHelper
    {
        public static string GetGateway()
        {
            string gatewayString = "";
            NetworkInterface[] interfaceArray = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var adapter in interfaceArray)
            {
                IPInterfaceProperties interfaceProperties = adapter.GetIPProperties();

                GatewayIPAddressInformationCollection gatewayCollection = interfaceProperties.GatewayAddresses;

                foreach (GatewayIPAddressInformation gateway in gatewayCollection)
                {
                    // The first gateway that passes IsPingIP wins. The outer check then stops the
                    // adapter loop, and "" comes back when no gateway passes.
                    if (IsPingIP(gateway.Address.ToString()))
                    {
                        gatewayString = gateway.Address.ToString();
                        break;
                    }
                }
                if(gatewayString.Length > 0)
                {
                    break;
                }
            }


            return gatewayString;
        }

        public static bool IsPingIP(string strIP)
        {
            try
            {
                // Returns true as soon as Send returns, whatever the reply's Status, so a 200 ms
                // timeout still counts; only an exception from Send gives false.
                using (Ping ping = new Ping())
                {
                    ping.Send(strIP, 200);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
