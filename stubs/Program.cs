// Stand-in program for what is not this program: the DSP devices and the network-audio (Dnet)
// devices, played on this machine's loopback.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DSPcore.lib;
using static DSPcore.lib.BaseRawLib;

namespace DSPstub
{
    public static class Program
    {
        /// <summary>
        /// DSPstub [--port N] --device MODEL[:SUBMODEL] ... [--dnet COUNT] [--dnet-port P]
        /// Plays each device on 127.0.0.1:N (default 50100) and COUNT Dnet devices on
        /// 127.0.0.1:P (default 50200) until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = 50100;
            int dnetPort = 50200;
            int dnetCount = 0;
            List<(ushort, byte)> devices = new List<(ushort, byte)>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--device")
                {
                    string[] m = args[i + 1].Split(':');
                    devices.Add((ushort.Parse(m[0]), m.Length > 1 ? byte.Parse(m[1]) : (byte)0));
                }
                else if (args[i] == "--dnet")
                {
                    dnetCount = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--dnet-port")
                {
                    dnetPort = int.Parse(args[i + 1]);
                }
            }
            DeviceServer server = new DeviceServer(port, devices);
            server.Start();
            Console.WriteLine("DSP devices on 127.0.0.1:" + server.Port + ": " + devices.Count);
            if (dnetCount > 0)
            {
                DnetServer dnet = new DnetServer(dnetPort, dnetCount);
                dnet.Start();
                Console.WriteLine("Dnet devices on 127.0.0.1:" + dnet.Port + ": " + dnetCount);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// A UDP port on 127.0.0.1 (port 0 takes a free one) that a stand-in answers on: its
    /// receive thread hands each packet to Receive.
    /// </summary>
    public abstract class StubServer
    {
        public int Port;
        private UdpClient udp;

        protected StubServer(int port)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        public void Start()
        {
            new Thread(() => sLinkSocket.ReceivePackets(udp, Receive)) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public void Stop()
        {
            udp.Close();
        }

        protected abstract void Receive(tag_Packet p, IPEndPoint from);

        /// <summary>
        /// Answers as the device with this MAC; once the server is stopping the answer is
        /// dropped, as a real device's would be.
        /// </summary>
        protected void Reply(IPEndPoint to, string mac, tag_Packet p)
        {
            p.MAC = mac;
            sLinkSocket.SendPacket(udp, p, to);
        }
    }
}
