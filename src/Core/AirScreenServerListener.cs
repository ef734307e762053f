using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace AirScreenPCClient.Core
{
    /// <summary>
    /// Keeps the list of receivers that announce themselves on the LAN. An announcement is a UDP
    /// packet to airScreenTCPPort: tag 0x50510020, total length, the byte count of the UTF-8 name,
    /// the name, then the UTF-8 PIN (empty when the receiver has none).
    /// </summary>
    class AirScreenServerListener
    {
        private const int AnnouncementTag = 0x50510020;

        private static AirScreenServerListener inst;
        /// <summary>
        /// Made on first use, on the UI thread, whose dispatcher then owns the list.
        /// </summary>
        public static AirScreenServerListener Inst
        {
            get
            {
                if (inst == null)
                {
                    inst = new AirScreenServerListener();
                }
                return inst;
            }
        }

        public ObservableCollection<ServerItemInfo> ServerItemInfoList { get; private set; }

        private Dispatcher dispatcher;
        private DispatcherTimer ttlTimer = new DispatcherTimer();

        private AirScreenServerListener()
        {
            ServerItemInfoList = new ObservableCollection<ServerItemInfo>();
            dispatcher = Dispatcher.CurrentDispatcher;
            ttlTimer.Interval = TimeSpan.FromSeconds(1);
            ttlTimer.Tick += TtlTimer_Tick;
            ttlTimer.Start();

            Thread listenThread = new Thread(ListenThreadProc);
            listenThread.Name = "[AS] Server Listener";
            listenThread.IsBackground = true;
            listenThread.Start();
        }

        /// <summary>
        /// Items whose Ttl reaches 0 have missed about 20 announcements and leave the list.
        /// </summary>
        private void TtlTimer_Tick(object sender, EventArgs e)
        {
            foreach (ServerItemInfo item in ServerItemInfoList.ToArray())
            {
                item.DecreaseTtl();
                if (item.Ttl <= 0)
                {
                    ServerItemInfoList.Remove(item);
                }
            }
        }

        /// <summary>
        /// The PC's own device-name broadcast reaches the same port; its tag differs, so it is
        /// skipped like any other packet that is not an announcement.
        /// </summary>
        private void ListenThreadProc()
        {
            UdpClient udpClient = new UdpClient();
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, AirScreenGlobalParameters.airScreenTCPPort));
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = udpClient.Receive(ref remote);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (data.Length < 12 || BitConverter.ToInt32(data, 0) != AnnouncementTag)
                {
                    continue;
                }
                int length = BitConverter.ToInt32(data, 4);
                int nameLength = BitConverter.ToInt32(data, 8);
                if (length > data.Length || nameLength < 0 || nameLength > length - 12)
                {
                    continue;
                }
                string name = Encoding.UTF8.GetString(data, 12, nameLength);
                string pinCode = Encoding.UTF8.GetString(data, 12 + nameLength, length - 12 - nameLength);
                string ip = remote.Address.ToString();
                dispatcher.BeginInvoke(new Action(() => AddOrRenew(ip, name, pinCode)));
            }
        }

        private void AddOrRenew(string ip, string name, string pinCode)
        {
            ServerItemInfo item = ServerItemInfoList.FirstOrDefault(i => i.Info1 == ip);
            if (item == null)
            {
                ServerItemInfoList.Add(new ServerItemInfo(name, ip, "", pinCode));
                return;
            }
            item.RenewTtl();
            item.Name = name;
            item.PinCode = pinCode;
        }
    }
}
