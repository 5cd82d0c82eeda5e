/*
 * Finds the other PCs running this program on the local network and elects one master among them.
 * Start binds a UDP socket on pgmConfig.PCport, starts a background receive thread that passes
 * packets to Receive, and starts a one-second timer that runs Announce. Announce broadcasts this
 * PC's name and start time, then marks PCs unheard for three seconds as offline and picks the
 * master. Heard, on the receive thread, adds or refreshes entries in PCdata. Both threads touch
 * PCdata under lockList, and the PC with the smallest StartTicks wins the election.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static DSPcore.lib.BaseRawLib;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    /// <summary>
    /// This PC and the other PCs running the program. Each announces itself on the link every
    /// second; the one that started first is the master. PCdata[0] is this PC.
    /// </summary>
    public static class ConnPC
    {
        #region State

        /// <summary>
        /// One known PC. StartTicks is both its identity, since Heard matches entries on it, and
        /// its rank in the election, where smaller means it started earlier.
        /// </summary>
        public class tag_PCdata
        {
            public string Name = "";
            public string ipString = "";
            public PC_MODE pcMode = PC_MODE.OFFLINE;
            public long StartTicks;
            public List<PGMconfigType> Config = new List<PGMconfigType>();
            public DateTime LastSeen;
        }

        /// <summary>
        /// Starts as MASTER so a lone PC is master at once; Announce changes it to SLAVE as soon as
        /// an earlier PC has been heard.
        /// </summary>
        public static tag_PCdata MyPCdata = new tag_PCdata() { Name = Environment.MachineName, StartTicks = DateTime.Now.Ticks, pcMode = PC_MODE.MASTER };
        /// <summary>
        /// Index 0 is always this PC, so every loop over the others starts at 1.
        /// </summary>
        public static tag_PCdata[] PCdata = new tag_PCdata[] { MyPCdata };

        private static UdpClient udp;
        private static Timer timer;
        /// <summary>
        /// Guards the contents of PCdata and the modes of its entries, which the timer thread and
        /// the receive thread both change.
        /// </summary>
        private static readonly object lockList = new object();

        #endregion

        #region Announcements

        /// <summary>
        /// Whether this PC's configuration holds the setting.
        /// </summary>
        public static bool CheckPCconfig(PGMconfigType type)
        {
            return MyPCdata.Config.Contains(type);
        }

        public static void Start()
        {
            // Calling Start again before Stop does nothing, so only one socket, receive thread and
            // timer exist at a time.
            if (udp != null)
            {
                return;
            }
            udp = new UdpClient();
            // ReuseAddress has to be set before Bind for it to take effect on the shared port.
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, pgmConfig.PCport));
            udp.EnableBroadcast = true;
            // The thread gets its own reference, so a later Stop setting udp to null does not
            // change the client it reads from.
            UdpClient client = udp;
            new Thread(() => sLinkSocket.ReceivePackets(client, Receive)) { IsBackground = true, Name = "ConnPC" }.Start();
            timer = new Timer(Announce, null, 0, 1000);
        }

        public static void Stop()
        {
            timer?.Dispose();
            udp?.Close();
            udp = null;
        }

        private static void Announce(object state)
        {
            // Local copy, because Stop can set udp to null on another thread between the check and
            // the send.
            UdpClient client = udp;
            if (client != null)
            {
                tag_Packet p = new tag_Packet() { Cmd = RAW_CMD.PC_HELLO, Data = MyPCdata.Name, Time = MyPCdata.StartTicks };
                sLinkSocket.SendPacket(client, p, new IPEndPoint(IPAddress.Parse(pgmConfig.SearchIP), pgmConfig.PCport));
            }
            lock (lockList)
            {
                bool master = true;
                for (int i = 1; i < PCdata.Length; i++)
                {
                    // An announcement comes every second, so three seconds of silence means about
                    // three missed packets. Example: LastSeen 4 s ago gives OFFLINE, and that PC
                    // is then left out of the election.
                    if (DateTime.Now - PCdata[i].LastSeen > TimeSpan.FromSeconds(3))
                    {
                        PCdata[i].pcMode = PC_MODE.OFFLINE;
                    }
                    else if (PCdata[i].StartTicks < MyPCdata.StartTicks)
                    {
                        // Example: this PC has StartTicks 500 and a live PC has 400, so this PC is
                        // not master.
                        master = false;
                    }
                }
                for (int i = 1; i < PCdata.Length; i++)
                {
                    if (PCdata[i].pcMode != PC_MODE.OFFLINE)
                    {
                        PCdata[i].pcMode = master ? PC_MODE.SLAVE : PC_MODE.MASTER;
                    }
                }
                MyPCdata.pcMode = master ? PC_MODE.MASTER : PC_MODE.SLAVE;
            }
        }

        private static void Receive(tag_Packet p, IPEndPoint from)
        {
            if (p.Cmd == RAW_CMD.PC_HELLO && p.Time != MyPCdata.StartTicks)
            {
                Heard(p.Data, from.Address.ToString(), p.Time);
            }
        }

        /// <summary>
        /// An announcement: a PC not heard before is added to PCdata.
        /// </summary>
        private static void Heard(string name, string ip, long startTicks)
        {
            lock (lockList)
            {
                tag_PCdata pc = null;
                for (int i = 1; i < PCdata.Length; i++)
                {
                    if (PCdata[i].StartTicks == startTicks)
                    {
                        pc = PCdata[i];
                    }
                }
                if (pc == null)
                {
                    pc = new tag_PCdata() { StartTicks = startTicks };
                    tag_PCdata[] list = PCdata;
                    Array.Resize(ref list, list.Length + 1);
                    list[list.Length - 1] = pc;
                    // Array.Resize builds a new array. Publishing it only after the new entry is
                    // filled means a reader holding the old array never sees a null slot.
                    PCdata = list;
                }
                pc.Name = name;
                pc.ipString = ip;
                pc.LastSeen = DateTime.Now;
                // Provisional mode until the next Announce recomputes all modes.
                pc.pcMode = startTicks < MyPCdata.StartTicks ? PC_MODE.MASTER : PC_MODE.SLAVE;
            }
        }
        #endregion
    }
}
