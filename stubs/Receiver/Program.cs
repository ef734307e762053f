// Plain stand-in for the screen receiver (a TV box app) the client connects to. It announces itself by UDP,
// accepts the client's TCP connection and prints each packet it gets, and sends the full-screen/thumbnail
// switch and the reverse-connection request when they are typed on the console.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Receiver
{
    class Program
    {
        private const int ReceiverPort = 17080;
        private const int ReversePort = 17081;

        private const int TagSwitchScreen = 0x50510003;
        private const int TagAnnounce = 0x50510020;
        private const int TagReverse = 0x50510021;

        private static readonly object clientLock = new object();
        private static TcpClient client;
        private static IPAddress lastClientAddress;

        /// <summary>
        /// Usage: Receiver.exe [name] [pin] [announce-address]
        /// </summary>
        static void Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "Receiver stand-in";
            string pin = args.Length > 1 ? args[1] : "";
            IPAddress announceAddress = args.Length > 2 ? IPAddress.Parse(args[2]) : IPAddress.Broadcast;

            StartBackground(() => Announce(name, pin, announceAddress));
            StartBackground(Serve);

            Console.WriteLine("Commands: full | thumb | reverse PIN [address, default: the last client] | quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 0)
                {
                    continue;
                }

                switch (parts[0])
                {
                    case "full":
                        SendToClient(Packet(TagSwitchScreen, BitConverter.GetBytes(1920)));
                        break;
                    case "thumb":
                        SendToClient(Packet(TagSwitchScreen, BitConverter.GetBytes(0)));
                        break;
                    case "reverse":
                        SendReverse(parts);
                        break;
                    case "quit":
                        return;
                    default:
                        Console.WriteLine("Unknown command");
                        break;
                }
            }
        }

        private static void StartBackground(ThreadStart start)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Builds a packet: int tag, int total length including the 8-byte header, then the parts in order.
        /// </summary>
        private static byte[] Packet(int tag, params byte[][] parts)
        {
            int length = 8;
            foreach (byte[] part in parts)
            {
                length += part.Length;
            }

            byte[] packet = new byte[length];
            Array.Copy(BitConverter.GetBytes(tag), 0, packet, 0, 4);
            Array.Copy(BitConverter.GetBytes(length), 0, packet, 4, 4);

            int offset = 8;
            foreach (byte[] part in parts)
            {
                Array.Copy(part, 0, packet, offset, part.Length);
                offset += part.Length;
            }

            return packet;
        }

        /// <summary>
        /// Once a second sends name and PIN to announceAddress:17080.
        /// </summary>
        private static void Announce(string name, string pin, IPAddress announceAddress)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] packet = Packet(TagAnnounce, BitConverter.GetBytes(nameBytes.Length), nameBytes, Encoding.UTF8.GetBytes(pin));
            IPEndPoint target = new IPEndPoint(announceAddress, ReceiverPort);

            using (UdpClient udp = new UdpClient())
            {
                udp.EnableBroadcast = true;

                while (true)
                {
                    try
                    {
                        udp.Send(packet, packet.Length, target);
                    }
                    catch (SocketException e)
                    {
                        Console.WriteLine("Announce failed: " + e.Message);
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Accepts one client at a time on TCP 17080 and prints the tag and length of each packet.
        /// </summary>
        private static void Serve()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, ReceiverPort);
            listener.Start();

            while (true)
            {
                TcpClient accepted = listener.AcceptTcpClient();
                EndPoint remote = accepted.Client.RemoteEndPoint;
                Console.WriteLine("Client connected: " + remote);

                lock (clientLock)
                {
                    client = accepted;
                    lastClientAddress = ((IPEndPoint)remote).Address;
                }

                try
                {
                    NetworkStream stream = accepted.GetStream();
                    byte[] header = new byte[8];

                    while (ReadFully(stream, header, 8))
                    {
                        int tag = BitConverter.ToInt32(header, 0);
                        int length = BitConverter.ToInt32(header, 4);

                        if (length < 8 || !ReadFully(stream, new byte[length - 8], length - 8))
                        {
                            break;
                        }

                        Console.WriteLine("Packet tag 0x" + tag.ToString("X8") + " length " + length);
                    }
                }
                catch (IOException e)
                {
                    Console.WriteLine("Connection error: " + e.Message);
                }

                lock (clientLock)
                {
                    client = null;
                }

                accepted.Close();
                Console.WriteLine("Client closed: " + remote);
            }
        }

        /// <summary>
        /// Reads exactly count bytes; false when the connection ends first.
        /// </summary>
        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int received = 0;

            while (received < count)
            {
                int n = stream.Read(buffer, received, count - received);

                if (n <= 0)
                {
                    return false;
                }

                received += n;
            }

            return true;
        }

        private static void SendToClient(byte[] packet)
        {
            lock (clientLock)
            {
                if (client == null)
                {
                    Console.WriteLine("No client connected");
                    return;
                }

                try
                {
                    client.GetStream().Write(packet, 0, packet.Length);
                    Console.WriteLine("Sent tag 0x" + BitConverter.ToInt32(packet, 0).ToString("X8") + " length " + packet.Length);
                }
                catch (IOException e)
                {
                    Console.WriteLine("Send failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// "reverse PIN [address]": asks the client at address (default: the last client that connected)
        /// to connect back, by UDP to port 17081.
        /// </summary>
        private static void SendReverse(string[] parts)
        {
            if (parts.Length < 2)
            {
                Console.WriteLine("Usage: reverse PIN [address]");
                return;
            }

            IPAddress address;

            if (parts.Length > 2)
            {
                if (!IPAddress.TryParse(parts[2], out address))
                {
                    Console.WriteLine("Bad address " + parts[2]);
                    return;
                }
            }
            else
            {
                lock (clientLock)
                {
                    address = lastClientAddress;
                }

                if (address == null)
                {
                    Console.WriteLine("No client has connected yet; give an address");
                    return;
                }
            }

            byte[] packet = Packet(TagReverse, Encoding.UTF8.GetBytes(parts[1]));

            using (UdpClient udp = new UdpClient())
            {
                udp.Send(packet, packet.Length, new IPEndPoint(address, ReversePort));
            }

            Console.WriteLine("Sent reverse request to " + address + ":" + ReversePort);
        }
    }
}
