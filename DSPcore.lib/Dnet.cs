using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using static DSPcore.lib.BaseRawLib;
using static DSPcore.lib.kStruct;
using static DSPcore.lib.sLinkSocket;

namespace DSPcore.lib
{
    /// <summary>
    /// The network-audio (Dnet) devices: their table, kept by a poll of the device list and the
    /// levels, and the commands that subscribe and rename their channels. Answers come on the
    /// link's receive thread, and evnDnetData reports them from that thread.
    /// </summary>
    public static class Dnet
    {
        #region Types

        /// <summary>
        /// What a device tells about itself, in answer to a search or an info request.
        /// </summary>
        public class tag_DnetInfo
        {
            public string Name = "";
            public byte[] MAC = new byte[6];
            public string IP = "";
            public string Model = "";
            public string MCUver = "";
            public string FPGAver = "";
            /// <summary>
            /// Mbit/s
            /// </summary>
            public int LinkSpeed;
            /// <summary>
            /// Hz
            /// </summary>
            public int Samplerate;
            public string[] TXname = new string[0];
            public string[] RXname = new string[0];
        }

        /// <summary>
        /// Meter levels 0..254 of a device's channels, in answer to a level poll.
        /// </summary>
        public class tag_DnetLevel
        {
            public byte[] TX = new byte[0];
            public byte[] RX = new byte[0];
        }

        /// <summary>
        /// The transmitter a receive channel is subscribed to, by device and channel name; empty
        /// names are no subscription.
        /// </summary>
        public class tag_DnetSubscription
        {
            public string Device = "";
            public string Channel = "";
        }

        public class tag_TXchannel
        {
            public string DisplayName = "";
            public byte Level;
        }

        /// <summary>
        /// A receive channel and the transmitting device and channel it is subscribed to ("" none).
        /// </summary>
        public class tag_RXchannel : tag_TXchannel
        {
            public string ReciveDevice = "";
            public string ReciveFromCH = "";
        }

        public class tag_CheckList
        {
            /// <summary>
            /// Set by the map once the device's block exists; until then its subscription answers
            /// are stored but not reported.
            /// </summary>
            public bool CreateUI;
        }

        /// <summary>
        /// One device of DnetDevices; its index is the device id of the map and the commands.
        /// </summary>
        public class tag_DnetDevice
        {
            public tag_DnetInfo devInfo = new tag_DnetInfo();
            /// <summary>
            /// ForUpdate when the device is new or its info changed; the map sets Ready when its
            /// block shows it.
            /// </summary>
            public DeviceStatus Status = DeviceStatus.ForUpdate;
            /// <summary>
            /// The name the device had when it was found.
            /// </summary>
            public string ConstName = "";
            /// <summary>
            /// Slot of the device's map position for GetPos and SetPos.
            /// </summary>
            public int DevicePosID = -1;
            /// <summary>
            /// Polls sent since the device last answered.
            /// </summary>
            public int WaitingCount;
            public tag_CheckList CheckList = new tag_CheckList();
            public tag_TXchannel[] txChanData = new tag_TXchannel[0];
            public tag_RXchannel[] rxChanData = new tag_RXchannel[0];
            internal IPEndPoint Link;

            public string DeviceNameDisplay { get { return devInfo.Name; } }
            public string ipString { get { return devInfo.IP; } }
            public string MacString { get { return MacText(devInfo.MAC); } }
            public string ModelName { get { return devInfo.Model; } }
            public string MCUver { get { return devInfo.MCUver; } }
            public string FPGAver { get { return devInfo.FPGAver; } }
            public int LinkSpeed { get { return devInfo.LinkSpeed; } }
            public int Samplerate { get { return devInfo.Samplerate; } }
            public int txChanNum { get { return txChanData.Length; } }
            public int rxChanNum { get { return rxChanData.Length; } }
        }

        /// <summary>
        /// A block position on the map in percent of its size, kept per device MAC; the program
        /// saves DevicePos when the map reports POSITION_SET.
        /// </summary>
        public class tag_DnetPos
        {
            public string MAC = "";
            public double X;
            public double Y;
        }

        public delegate void NotifyDnetData(DeviceStatus sta, int devID);

        #endregion

        #region State

        /// <summary>
        /// RecListChange: a device was added; ForUpdate: its info changed; ReSetSubscribe: its
        /// subscriptions came in; ReSetMAP: its names changed, so the lines are resolved again.
        /// </summary>
        public static event NotifyDnetData evnDnetData;

        public static tag_DnetDevice[] DnetDevices = new tag_DnetDevice[0];
        public static List<tag_DnetPos> DevicePos = new List<tag_DnetPos>();

        /// <summary>
        /// Set by the map after it created blocks: the next poll reads every device's names again.
        /// </summary>
        public static bool GetTXchannelName;

        /// <summary>
        /// Set when a device is added and cleared by the map once its lines are drawn; until then
        /// the device-list poll asks the shown devices for their subscriptions again.
        /// </summary>
        public static bool CreateDnetUI;

        /// <summary>
        /// Level polls per device-list poll.
        /// </summary>
        private const int SearchEvery = 10;

        private static Timer pollTimer;
        private static int pollCount;
        private static readonly object lockTable = new object();

        #endregion

        #region Start, search and poll

        /// <summary>
        /// Opens the link and starts the device-list and level poll.
        /// </summary>
        public static void Start()
        {
            sLinkSocket.evnReceive -= Receive;
            sLinkSocket.evnReceive += Receive;
            sLinkSocket.Open();
            if (pollTimer == null)
            {
                pollTimer = new Timer(Poll, null, pgmConfig.VUrate, pgmConfig.VUrate);
            }
        }

        public static void Stop()
        {
            pollTimer?.Dispose();
            pollTimer = null;
            sLinkSocket.evnReceive -= Receive;
        }

        /// <summary>
        /// Empties the device table, for a reload.
        /// </summary>
        public static void Clear()
        {
            lock (lockTable)
            {
                DnetDevices = new tag_DnetDevice[0];
                CreateDnetUI = false;
                GetTXchannelName = false;
            }
        }

        /// <summary>
        /// Asks every Dnet device at pgmConfig.SearchIP to answer with its info.
        /// </summary>
        public static void Search()
        {
            Start();
            SnapUdpFunc.SendPacket(new tag_Packet() { Cmd = RAW_CMD.DNET_SEARCH }, pgmConfig.SearchIP, pgmConfig.DnetPort);
        }

        /// <summary>
        /// Each tick polls every device's levels and counts the poll in WaitingCount; every
        /// SearchEvery ticks the device list is searched again.
        /// </summary>
        private static void Poll(object state)
        {
            tag_DnetDevice[] list = DnetDevices;
            bool names = GetTXchannelName;
            GetTXchannelName = false;
            bool search = pollCount++ % SearchEvery == 0;
            if (search)
            {
                SnapUdpFunc.SendPacket(new tag_Packet() { Cmd = RAW_CMD.DNET_SEARCH }, pgmConfig.SearchIP, pgmConfig.DnetPort);
            }
            for (int i = 0; i < list.Length; i++)
            {
                list[i].WaitingCount++;
                Send(list[i], new tag_Packet() { Cmd = RAW_CMD.DNET_LEVEL });
                if (names)
                {
                    Send(list[i], new tag_Packet() { Cmd = RAW_CMD.DNET_INFO });
                }
                if (search && CreateDnetUI && list[i].CheckList.CreateUI)
                {
                    Send(list[i], new tag_Packet() { Cmd = RAW_CMD.DNET_QUERY });
                }
            }
        }

        private static void Send(tag_DnetDevice dev, tag_Packet p)
        {
            p.MAC = dev.MacString;
            p.Time = DateTime.Now.Ticks;
            SnapUdpFunc.SendPacket(p, dev.Link.Address.ToString(), dev.Link.Port);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Subscribes a receive channel to a transmit channel. The ends come in either order (a
        /// drag starts on either side); the receiving device is sent the transmitter's device and
        /// channel names and answers with its subscriptions.
        /// </summary>
        /// <returns>false when the ends are not a TX and an RX channel of two devices</returns>
        public static bool dnet_Set_Subscription(tag_module_header from, tag_module_header to)
        {
            tag_module_header tx = from.IOside == IOside.TX ? from : to;
            tag_module_header rx = from.IOside == IOside.TX ? to : from;
            if (tx.IOside != IOside.TX || rx.IOside != IOside.RX || tx.DeviceID == rx.DeviceID)
            {
                return false;
            }
            tag_DnetDevice txDev = DnetDevices[tx.DeviceID];
            tag_DnetSubscription sub = new tag_DnetSubscription()
            {
                Device = txDev.DeviceNameDisplay,
                Channel = txDev.txChanData[tx.chindex].DisplayName
            };
            Send(DnetDevices[rx.DeviceID], new tag_Packet() { Cmd = RAW_CMD.DNET_SUBSCRIBE, Ch = rx.chindex, Data = ToJson(sub) });
            return true;
        }

        /// <summary>
        /// Clears the subscription of receive channel chindex of device DeviceID.
        /// </summary>
        public static void dnet_Set_UNsubscription(tag_module_header rx)
        {
            Send(DnetDevices[rx.DeviceID], new tag_Packet() { Cmd = RAW_CMD.DNET_UNSUBSCRIBE, Ch = rx.chindex });
        }

        /// <summary>
        /// Asks a device for its subscriptions; they come back as ReSetSubscribe.
        /// </summary>
        public static void dnet_subscription_query(int devID)
        {
            Send(DnetDevices[devID], new tag_Packet() { Cmd = RAW_CMD.DNET_QUERY });
        }

        /// <summary>
        /// Renames a device; name is "XXXX!new name", XXXX the hex of MAC bytes 4 and 5, which
        /// the device checks against its own.
        /// </summary>
        public static void dnet_set_device_name(int devID, string name)
        {
            Send(DnetDevices[devID], new tag_Packet() { Cmd = RAW_CMD.DNET_DEVICE_NAME, Data = name });
        }

        /// <summary>
        /// Renames transmit channel ch (1-based); name is "c!new name", c the 0-based channel.
        /// </summary>
        public static void dnet_set_tx_channel_name(int devID, UInt16 ch, string name)
        {
            Send(DnetDevices[devID], new tag_Packet() { Cmd = RAW_CMD.DNET_TX_NAME, Ch = ch, Data = name });
        }

        /// <summary>
        /// Renames receive channel ch (1-based) of the device at ip; name as for a transmit channel.
        /// </summary>
        public static void dnet_set_rx_channel_name(string ip, UInt16 ch, string name)
        {
            tag_DnetDevice dev = Array.Find(DnetDevices, d => d.ipString == ip);
            if (dev != null)
            {
                Send(dev, new tag_Packet() { Cmd = RAW_CMD.DNET_RX_NAME, Ch = ch, Data = name });
            }
        }

        #endregion

        #region Lookups and positions

        /// <summary>
        /// Index of the device shown under name, -1 if none.
        /// </summary>
        public static int SearchDeviceName(string name)
        {
            return Array.FindIndex(DnetDevices, d => d.DeviceNameDisplay == name);
        }

        /// <summary>
        /// Index of the transmit channel of device dev named name, -1 if none.
        /// </summary>
        public static int SearchTXchName(int dev, string name)
        {
            return Array.FindIndex(DnetDevices[dev].txChanData, c => c.DisplayName == name);
        }

        /// <summary>
        /// Saved map position in percent; (0,0) is none.
        /// </summary>
        public static tag_Point GetPos(int posID)
        {
            return new tag_Point(DevicePos[posID].X, DevicePos[posID].Y);
        }

        public static void SetPos(int posID, double x, double y)
        {
            DevicePos[posID].X = x;
            DevicePos[posID].Y = y;
        }

        public static string MacText(byte[] mac)
        {
            return BitConverter.ToString(mac).Replace('-', ':');
        }

        private static int SearchMAC(tag_DnetDevice[] list, string mac)
        {
            return Array.FindIndex(list, d => d.MacString == mac);
        }

        #endregion

        #region Answers

        /// <summary>
        /// An answer, on the link's receive thread. The table is read once: a Clear on another
        /// thread swaps DnetDevices, not this copy of it.
        /// </summary>
        private static void Receive(tag_Packet p, IPEndPoint from)
        {
            tag_DnetDevice[] list = DnetDevices;
            int id = SearchMAC(list, p.MAC);
            switch (p.Cmd)
            {
                case RAW_CMD.DNET_INFO:
                    SetInfo(FromJson<tag_DnetInfo>(p.Data), from);
                    break;
                case RAW_CMD.DNET_LEVEL:
                    if (id >= 0)
                    {
                        tag_DnetLevel lv = FromJson<tag_DnetLevel>(p.Data);
                        tag_DnetDevice dev = list[id];
                        dev.WaitingCount = 0;
                        for (int i = 0; i < lv.TX.Length && i < dev.txChanData.Length; i++)
                        {
                            dev.txChanData[i].Level = lv.TX[i];
                        }
                        for (int i = 0; i < lv.RX.Length && i < dev.rxChanData.Length; i++)
                        {
                            dev.rxChanData[i].Level = lv.RX[i];
                        }
                    }
                    break;
                case RAW_CMD.DNET_SUBSCRIPTION:
                    if (id >= 0)
                    {
                        SetSubscription(list[id], id, FromJson<tag_DnetSubscription[]>(p.Data));
                    }
                    break;
            }
        }

        /// <summary>
        /// A device's info: a new MAC is added to the table (RecListChange); a known device whose
        /// info changed is updated (ForUpdate, and ReSetMAP once its block exists).
        /// </summary>
        private static void SetInfo(tag_DnetInfo info, IPEndPoint from)
        {
            int id;
            bool added = false;
            tag_DnetDevice dev;
            lock (lockTable)
            {
                id = SearchMAC(DnetDevices, MacText(info.MAC));
                if (id >= 0)
                {
                    dev = DnetDevices[id];
                    dev.Link = from;
                    if (ToJson(dev.devInfo) == ToJson(info))
                    {
                        return;
                    }
                }
                else
                {
                    dev = new tag_DnetDevice() { ConstName = info.Name, DevicePosID = PosSlot(MacText(info.MAC)), Link = from };
                }
                dev.devInfo = info;
                dev.txChanData = Channels(dev.txChanData, info.TXname);
                dev.rxChanData = Channels(dev.rxChanData, info.RXname);
                dev.Status = DeviceStatus.ForUpdate;
                if (id < 0)
                {
                    tag_DnetDevice[] list = DnetDevices;
                    Array.Resize(ref list, list.Length + 1);
                    id = list.Length - 1;
                    list[id] = dev;
                    DnetDevices = list;
                    CreateDnetUI = true;
                    added = true;
                }
            }
            if (added)
            {
                evnDnetData?.Invoke(DeviceStatus.RecListChange, id);
                return;
            }
            evnDnetData?.Invoke(DeviceStatus.ForUpdate, id);
            if (dev.CheckList.CreateUI)
            {
                evnDnetData?.Invoke(DeviceStatus.ReSetMAP, id);
            }
        }

        /// <summary>
        /// The channels for a list of names; channels that stay keep their level and subscription.
        /// </summary>
        private static T[] Channels<T>(T[] old, string[] names) where T : tag_TXchannel, new()
        {
            T[] ch = old;
            Array.Resize(ref ch, names.Length);
            for (int i = 0; i < ch.Length; i++)
            {
                ch[i] = ch[i] ?? new T();
                ch[i].DisplayName = names[i];
            }
            return ch;
        }

        private static void SetSubscription(tag_DnetDevice dev, int id, tag_DnetSubscription[] sub)
        {
            tag_RXchannel[] rx = dev.rxChanData;
            for (int i = 0; i < rx.Length && i < sub.Length; i++)
            {
                rx[i].ReciveDevice = sub[i].Device;
                rx[i].ReciveFromCH = sub[i].Channel;
            }
            if (dev.CheckList.CreateUI)
            {
                evnDnetData?.Invoke(DeviceStatus.ReSetSubscribe, id);
            }
        }

        /// <summary>
        /// The position slot of a MAC, a new empty one for a MAC not seen before.
        /// </summary>
        private static int PosSlot(string mac)
        {
            int slot = DevicePos.FindIndex(p => p.MAC == mac);
            if (slot < 0)
            {
                DevicePos.Add(new tag_DnetPos() { MAC = mac });
                slot = DevicePos.Count - 1;
            }
            return slot;
        }

        #endregion
    }
}
