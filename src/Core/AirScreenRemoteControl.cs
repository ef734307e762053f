using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AirScreenPCClient.Core
{
    /// <summary>
    /// Takes a receiver's request to connect back. A request is a UDP packet to
    /// airScreenTCPPort + 1: tag 0x50510021, total length, then the UTF-8 PIN.
    /// </summary>
    class AirScreenRemoteControl : IDisposable
    {
        private const int ConnectRequestTag = 0x50510021;

        private UdpClient udpClient;

        public AirScreenRemoteControl()
        {
            udpClient = new UdpClient();
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, AirScreenGlobalParameters.airScreenTCPPort + 1));
            Thread listenThread = new Thread(ListenThreadProc);
            listenThread.Name = "[AS] Remote Control";
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        /// <summary>
        /// Ends when Dispose closes the socket.
        /// </summary>
        private void ListenThreadProc()
        {
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = udpClient.Receive(ref remote);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    if (udpClient.Client == null)
                    {
                        return;
                    }
                    continue;
                }
                if (data.Length < 8 || BitConverter.ToInt32(data, 0) != ConnectRequestTag)
                {
                    continue;
                }
                int length = Math.Min(BitConverter.ToInt32(data, 4), data.Length);
                string pinCode = Encoding.UTF8.GetString(data, 8, Math.Max(0, length - 8));
                if (AirScreenGlobalParameters.xmlReverseConnectOption != AirScreenGlobalParameters.ReverseConnectOption.NotAllow
                    && pinCode == AirScreenGlobalParameters.xmlReverseConnectPinCode)
                {
                    AirScreenGlobalParameters.mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                        AirScreenGlobalParameters.mainWindow.ConnectToServer(remote)));
                }
            }
        }

        public void Dispose()
        {
            udpClient.Close();
        }
    }
}
