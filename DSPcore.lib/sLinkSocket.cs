using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static DSPcore.lib.BaseRawLib;

namespace DSPcore.lib
{
    /// <summary>
    /// The UDP link to the devices. One socket on a free local port sends every command and
    /// receives every answer; the receive thread hands each packet on by its command.
    /// </summary>
    public static class sLinkSocket
    {
        public delegate void PacketReceive(tag_Packet packet, IPEndPoint from);
        public static event PacketReceive evnReceive;

        private static UdpClient udp;
        private static Thread rxThread;
        private static readonly object lockOpen = new object();

        /// <summary>
        /// Opens the link once; later calls do nothing.
        /// </summary>
        public static void Open()
        {
            lock (lockOpen)
            {
                if (udp != null)
                {
                    return;
                }
                udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                udp.EnableBroadcast = true;
                rxThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "sLinkSocket" };
                rxThread.Start(udp);
            }
        }

        public static void Close()
        {
            lock (lockOpen)
            {
                udp?.Close();
                udp = null;
            }
        }

        private static void ReceiveLoop(object state)
        {
            UdpClient client = (UdpClient)state;
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = client.Receive(ref from);
                }
                catch (SocketException)
                {
                    if (client.Client == null)
                    {
                        return;
                    }
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                tag_Packet p = Decode(data, data.Length);
                if (p != null)
                {
                    evnReceive?.Invoke(p, from);
                }
            }
        }

        /// <summary>
        /// Sending helpers.
        /// </summary>
        public static class SnapUdpFunc
        {
            public static void SendPacket(tag_Packet p, string ip, int port)
            {
                Open();
                byte[] data = Encode(p);
                try
                {
                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(ip), port));
                }
                catch (SocketException)
                {
                    // An unreachable address loses this packet only; the poll notices the device.
                }
            }
        }
    }
}
