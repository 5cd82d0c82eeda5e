using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static DSPcore.lib.BaseRawLib;

namespace DSPcore.lib
{
    /// <summary>
    /// The UDP link to the devices. One socket on a free local port sends every command and
    /// receives every answer; its receive thread hands each packet to evnReceive.
    /// </summary>
    public static class sLinkSocket
    {
        public delegate void PacketReceive(tag_Packet packet, IPEndPoint from);
        public static event PacketReceive evnReceive;

        private static UdpClient udp;
        private static readonly object lockOpen = new object();

        #region Link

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
                UdpClient client = udp;
                new Thread(() => ReceivePackets(client, (p, from) => evnReceive?.Invoke(p, from))) { IsBackground = true, Name = "sLinkSocket" }.Start();
            }
        }

        #endregion

        #region Packets on a socket

        /// <summary>
        /// Hands every packet that arrives on client to handle until client is closed. A failed
        /// receive (an unreachable port reported back) loses that call only.
        /// </summary>
        public static void ReceivePackets(UdpClient client, PacketReceive handle)
        {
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
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                tag_Packet p = Decode(data);
                if (p != null)
                {
                    handle(p, from);
                }
            }
        }

        /// <summary>
        /// Sends p from client to to. An unreachable address, or client closed under it, loses
        /// this packet only.
        /// </summary>
        public static void SendPacket(UdpClient client, tag_Packet p, IPEndPoint to)
        {
            byte[] data = Encode(p);
            try
            {
                client.Send(data, data.Length, to);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion

        /// <summary>
        /// Sending on the link.
        /// </summary>
        public static class SnapUdpFunc
        {
            public static void SendPacket(tag_Packet p, string ip, int port)
            {
                Open();
                sLinkSocket.SendPacket(udp, p, new IPEndPoint(IPAddress.Parse(ip), port));
            }
        }
    }
}
