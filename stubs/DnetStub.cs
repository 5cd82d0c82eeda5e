// Stand-in for the network-audio (Dnet) devices: the real ones cannot be had here. It plays
// several devices on one UDP port, each with named transmit and receive channels whose levels
// move; it keeps their names and subscriptions, changes them on the Dnet commands and answers
// the searches, polls and queries from them.
using System;
using System.Collections.Generic;
using System.Net;
using DSPcore.lib;
using static DSPcore.lib.BaseRawLib;
using static DSPcore.lib.Dnet;

namespace DSPstub
{
    /// <summary>
    /// One played Dnet device: its info (names) and the subscription of each receive channel.
    /// </summary>
    public class StubDnetDevice
    {
        public tag_DnetInfo Info;
        public tag_DnetSubscription[] Subscriptions;

        public StubDnetDevice(int index)
        {
            int chNum = 4 * (1 + index % 2);
            Info = new tag_DnetInfo()
            {
                Name = "DNET-" + (index + 1).ToString("00"),
                MAC = new byte[] { 2, 0, 0, 0, 1, (byte)(index + 1) },
                IP = "127.0.0." + (index + 1),
                Model = "DN-IO" + chNum,
                MCUver = "2.1." + index,
                FPGAver = "1.4.0",
                LinkSpeed = 1000,
                Samplerate = 48000,
                TXname = new string[chNum],
                RXname = new string[chNum]
            };
            Subscriptions = new tag_DnetSubscription[chNum];
            for (int i = 0; i < chNum; i++)
            {
                Info.TXname[i] = "TX " + (i + 1);
                Info.RXname[i] = "RX " + (i + 1);
                Subscriptions[i] = new tag_DnetSubscription();
            }
        }

        public string MAC
        {
            get { return MacText(Info.MAC); }
        }
    }

    /// <summary>
    /// The Dnet devices on one UDP port; a packet is for the device whose MAC it names.
    /// </summary>
    public class DnetServer : StubServer
    {
        public List<StubDnetDevice> Devices = new List<StubDnetDevice>();

        public DnetServer(int port, int count) : base(port)
        {
            for (int i = 0; i < count; i++)
            {
                Devices.Add(new StubDnetDevice(i));
            }
        }

        protected override void Receive(tag_Packet p, IPEndPoint from)
        {
            lock (Devices)
            {
                if (p.Cmd == RAW_CMD.DNET_SEARCH)
                {
                    foreach (StubDnetDevice d in Devices)
                    {
                        Reply(from, d.MAC, new tag_Packet() { Cmd = RAW_CMD.DNET_INFO, Data = ToJson(d.Info) });
                    }
                    return;
                }
                StubDnetDevice dev = Devices.Find(d => d.MAC == p.MAC);
                if (dev != null)
                {
                    Handle(dev, p, from);
                }
            }
        }

        /// <summary>
        /// Applies one command to the device and answers with the info or subscriptions it changed.
        /// </summary>
        private void Handle(StubDnetDevice d, tag_Packet p, IPEndPoint from)
        {
            switch (p.Cmd)
            {
                case RAW_CMD.DNET_LEVEL:
                    Reply(from, d.MAC, new tag_Packet() { Cmd = RAW_CMD.DNET_LEVEL, Time = p.Time, Data = ToJson(Levels(d)) });
                    return;
                case RAW_CMD.DNET_QUERY:
                    break;
                case RAW_CMD.DNET_SUBSCRIBE:
                    d.Subscriptions[p.Ch] = FromJson<tag_DnetSubscription>(p.Data);
                    break;
                case RAW_CMD.DNET_UNSUBSCRIBE:
                    d.Subscriptions[p.Ch] = new tag_DnetSubscription();
                    break;
                case RAW_CMD.DNET_DEVICE_NAME:
                    Rename(p.Data, BitConverter.ToString(d.Info.MAC, 4, 2).Replace("-", ""), n => d.Info.Name = n);
                    goto case RAW_CMD.DNET_INFO;
                case RAW_CMD.DNET_TX_NAME:
                    Rename(p.Data, (p.Ch - 1).ToString(), n => d.Info.TXname[p.Ch - 1] = n);
                    goto case RAW_CMD.DNET_INFO;
                case RAW_CMD.DNET_RX_NAME:
                    Rename(p.Data, (p.Ch - 1).ToString(), n => d.Info.RXname[p.Ch - 1] = n);
                    goto case RAW_CMD.DNET_INFO;
                case RAW_CMD.DNET_INFO:
                    Reply(from, d.MAC, new tag_Packet() { Cmd = RAW_CMD.DNET_INFO, Data = ToJson(d.Info) });
                    return;
                default:
                    return;
            }
            Reply(from, d.MAC, new tag_Packet() { Cmd = RAW_CMD.DNET_SUBSCRIPTION, Data = ToJson(d.Subscriptions) });
        }

        /// <summary>
        /// A rename is "key!name"; the device takes it only when key is its own.
        /// </summary>
        private static void Rename(string text, string key, Action<string> set)
        {
            int mark = text.IndexOf('!');
            if (mark >= 0 && text.Substring(0, mark) == key)
            {
                set(text.Substring(mark + 1));
            }
        }

        /// <summary>
        /// A moving test signal on each transmit channel; a receive channel meters the transmit
        /// channel it is subscribed to, nothing when that is not found.
        /// </summary>
        private tag_DnetLevel Levels(StubDnetDevice d)
        {
            tag_DnetLevel lv = new tag_DnetLevel() { TX = new byte[d.Info.TXname.Length], RX = new byte[d.Info.RXname.Length] };
            for (int i = 0; i < lv.TX.Length; i++)
            {
                lv.TX[i] = TxLevel(d, i);
            }
            for (int i = 0; i < lv.RX.Length; i++)
            {
                StubDnetDevice tx = Devices.Find(x => x.Info.Name == d.Subscriptions[i].Device);
                int ch = tx == null ? -1 : Array.IndexOf(tx.Info.TXname, d.Subscriptions[i].Channel);
                lv.RX[i] = ch < 0 ? (byte)0 : TxLevel(tx, ch);
            }
            return lv;
        }

        private byte TxLevel(StubDnetDevice d, int ch)
        {
            double t = Environment.TickCount64 / 1000.0;
            return (byte)Math.Round(150 + 80 * Math.Sin(t * 3 + Devices.IndexOf(d) + ch));
        }
    }
}
