using System;
using System.IO;
using System.Net;
using System.Threading;
using static DSPcore.lib.BaseRawLib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;
using static DSPcore.lib.sLinkSocket;

namespace DSPcore.lib
{
    /// <summary>
    /// Finds the devices, keeps their online state, loads their scenes and polls their levels and
    /// status. Every answer updates the device tables and raises the counters the windows poll.
    /// </summary>
    public static class ConnDSP
    {
        #region State

        /// <summary>
        /// Set by the program once the device cards exist; the cards' meters wait for it.
        /// </summary>
        public static bool CreateDeviceModule;

        /// <summary>
        /// While a local edit is being sent, the next FeedBackEnableCount answers of the side
        /// FeedBackResOnce do not refresh the editors, so the edit is not overwritten by its echo.
        /// </summary>
        public static int FeedBackEnableCount;
        public static string FeedBackResOnce = "";
        public static bool FeedBackEnable = true;

        /// <summary>
        /// A device with no answer for this long goes OFFLINE.
        /// </summary>
        public static TimeSpan OfflineTime = TimeSpan.FromSeconds(3);

        private static int identity = 255;
        private static Timer pollTimer;
        private static readonly object lockTable = new object();

        /// <summary>
        /// The device that blinks to identify itself, 255 none. Setting it turns the old one off
        /// and the new one on.
        /// </summary>
        public static int DeviceIdentity
        {
            get { return identity; }
            set
            {
                if (value == identity)
                {
                    return;
                }
                if (identity < DSPdata.DeviceCount)
                {
                    SendTo(identity, new tag_Packet() { Cmd = RAW_CMD.IDENTIFY, Code = 0 });
                }
                identity = value;
                if (identity < DSPdata.DeviceCount)
                {
                    SendTo(identity, new tag_Packet() { Cmd = RAW_CMD.IDENTIFY, Code = 1 });
                }
            }
        }

        #endregion

        #region Start, search and requests

        /// <summary>
        /// Opens the link and starts the level and status poll.
        /// </summary>
        public static void Start()
        {
            sLinkSocket.evnReceive -= Receive;
            sLinkSocket.evnReceive += Receive;
            sLinkSocket.Open();
            if (pollTimer == null)
            {
                pollTimer = new Timer(Poll, null, 0, pgmConfig.VUrate);
            }
        }

        /// <summary>
        /// Stops the poll and returns once a poll that was running has ended, so nothing polls
        /// the tables after this.
        /// </summary>
        public static void Stop()
        {
            if (pollTimer != null)
            {
                using (ManualResetEvent done = new ManualResetEvent(false))
                {
                    pollTimer.Dispose(done);
                    done.WaitOne();
                }
                pollTimer = null;
            }
            sLinkSocket.evnReceive -= Receive;
        }

        /// <summary>
        /// Asks every device at pgmConfig.SearchIP to answer with its identity.
        /// </summary>
        public static void Search()
        {
            Start();
            SnapUdpFunc.SendPacket(new tag_Packet() { Cmd = RAW_CMD.SEARCH }, pgmConfig.SearchIP, pgmConfig.DevicePort);
        }

        /// <summary>
        /// Asks a device for its whole scene; SceneLoaded rises when it is in the tables.
        /// </summary>
        public static void LoadScene(int DeviceID)
        {
            SendTo(DeviceID, new tag_Packet() { Cmd = RAW_CMD.SCENE_GET });
        }

        /// <summary>
        /// Asks a device for its names, presets and details; with wait, returns once they are in
        /// or after a second.
        /// </summary>
        public static void GetDetail(int DeviceID, bool wait)
        {
            DSPdata.arrDetail[DeviceID].Detail_State = kSTATE.OFF;
            SendTo(DeviceID, new tag_Packet() { Cmd = RAW_CMD.DETAIL_GET });
            DateTime end = DateTime.Now.AddSeconds(1);
            while (wait && DSPdata.arrDetail[DeviceID].Detail_State != kSTATE.ON && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Asks for the FIR coefficients of an output; they land in arrFIRdata.
        /// </summary>
        public static void GET_FIR_DATA(int DeviceID, IOside side, int ch, bool wait)
        {
            float[] old = ch < DSPdata.arrFIRdata[DeviceID].OutputFIRdata.Length ? DSPdata.arrFIRdata[DeviceID].OutputFIRdata[ch].fir_coefs : null;
            SendTo(DeviceID, new tag_Packet() { Cmd = RAW_CMD.FIR_GET, Ch = ch });
            DateTime end = DateTime.Now.AddSeconds(1);
            while (wait && old != null && DSPdata.arrFIRdata[DeviceID].OutputFIRdata[ch].fir_coefs == old && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Sends a firmware file to a device in blocks; dev_Mode runs through UPDATE and
        /// ENDREBOOT while it does.
        /// </summary>
        public static void SendFirmware(int DeviceID, string path)
        {
            byte[] file = File.ReadAllBytes(path);
            const int block = 4096;
            int count = (file.Length + block - 1) / block;
            DSPdata.arrDevice[DeviceID].dev_Mode = DEV_MODE.UPDATE;
            ProcBar.Header = "Firmware";
            ProcBar.Value = 0;
            ProcBar.TabValue = 100.0 / Math.Max(1, count);
            for (int i = 0; i < count; i++)
            {
                int len = Math.Min(block, file.Length - i * block);
                SendTo(DeviceID, new tag_Packet()
                {
                    Cmd = RAW_CMD.FIRMWARE,
                    Ch = i,
                    Code = (byte)(i == count - 1 ? 1 : 0),
                    Data = Convert.ToBase64String(file, i * block, len)
                });
                ProcBar.INCtab();
                Thread.Sleep(5);
            }
            ProcBar.Finish();
        }

        internal static void SendTo(int DeviceID, tag_Packet p)
        {
            DSPdata.tag_DSPdevice dev = DSPdata.arrDevice[DeviceID];
            p.MAC = dev.devMACstring;
            p.Time = DateTime.Now.Ticks;
            SnapUdpFunc.SendPacket(p, dev.devIPstring, dev.devPort);
        }

        /// <summary>
        /// Polls every known device for levels and status, and marks the silent ones OFFLINE.
        /// </summary>
        private static void Poll(object state)
        {
            ledState = ledState == 0 ? 1 : 0;
            for (int i = 0; i < DSPdata.DeviceCount; i++)
            {
                if (DSPdata.arrDevice[i].dev_Mode != DEV_MODE.OFFLINE &&
                    DateTime.Now - DSPdata.DeviceAr[i].LastAnswer > OfflineTime)
                {
                    DSPdata.arrDevice[i].dev_Mode = DEV_MODE.OFFLINE;
                }
                SendTo(i, new tag_Packet() { Cmd = RAW_CMD.STATUS_GET });
            }
        }

        #endregion

        #region Answers

        private static void Receive(tag_Packet p, IPEndPoint from)
        {
            if (p.Cmd == RAW_CMD.SEARCH_ACK)
            {
                AddDevice(FromJson<tag_Identity>(p.Data), from);
                return;
            }
            int id = DSPdata.SearchIDFromMAC(p.MAC);
            if (id < 0)
            {
                return;
            }
            DSPdata.tag_DeviceRes res = DSPdata.DeviceAr[id];
            res.LastAnswer = DateTime.Now;
            if (DSPdata.arrDevice[id].dev_Mode == DEV_MODE.OFFLINE)
            {
                DSPdata.arrDevice[id].dev_Mode = DEV_MODE.ONLINE;
            }
            switch (p.Cmd)
            {
                case RAW_CMD.SCENE:
                    SetScene(id, FromJson<tag_Scene>(p.Data));
                    break;
                case RAW_CMD.STATUS:
                    tag_Status st = FromJson<tag_Status>(p.Data);
                    DSPdata.arrDevice[id].DSPlevel = st.Level;
                    DSPdata.arrDevice[id].DSPstatus = st.Status;
                    DSPdata.arrDevice[id].GPI = st.GPI;
                    res.DevLag = (int)((DateTime.Now.Ticks - p.Time) / TimeSpan.TicksPerMillisecond);
                    res.DevLagAVG = (res.DevLagAVG * 7 + res.DevLag) / 8;
                    res.HandShakeLag = res.DevLag;
                    break;
                case RAW_CMD.FIR:
                    DSPdata.arrFIRdata[id].OutputFIRdata[p.Ch].fir_coefs = FromJson<float[]>(p.Data);
                    Answered(id, RAW_CMD.OUTPUT_FIR, p.Ch);
                    break;
                case RAW_CMD.FIRMWARE_STATE:
                    DSPdata.arrDevice[id].dev_Mode = (DEV_MODE)p.Code;
                    if (DSPdata.arrDevice[id].dev_Mode == DEV_MODE.ONLINE)
                    {
                        // Back from an update: the scene brings the new firmware version.
                        LoadScene(id);
                    }
                    break;
                case RAW_CMD.ACK:
                    Answered(id, (RAW_CMD)p.Code, p.Ch);
                    break;
            }
        }

        /// <summary>
        /// A device's answer to a search: a new MAC takes the next table entry, a known one is
        /// refreshed and set ONLINE again. A new device, or one that is now another model, is
        /// asked for its scene.
        /// </summary>
        private static void AddDevice(tag_Identity ident, IPEndPoint from)
        {
            lock (lockTable)
            {
                int id = DSPdata.SearchIDFromMAC(ident.MAC);
                bool added = id < 0;
                bool newModel = added || DSPdata.arrDevice[id].ModelData.ID != ident.ModelID || DSPdata.arrDevice[id].DeviceDetail.SubModel != ident.SubModel;
                if (added)
                {
                    if (DSPdata.DeviceCount >= DSPdata.MaxDevice)
                    {
                        return;
                    }
                    id = DSPdata.DeviceCount;
                    DSPdata.arrDevice[id].devMACstring = ident.MAC;
                }
                if (newModel)
                {
                    DSPdata.SetModel(id, ModelByID(ident.ModelID), ident.SubModel);
                }
                DSPdata.tag_DSPdevice dev = DSPdata.arrDevice[id];
                dev.devName = ident.Name;
                dev.devIPstring = from.Address.ToString();
                dev.devPort = from.Port;
                dev.Parameter.GroupID = (byte)ManageGroup.GroupOfMAC(ident.MAC);
                dev.devGroupName = dev.Parameter.GroupID > 0 ? ManageGroup.arrGroupDevice[dev.Parameter.GroupID].Name : "";
                dev.dev_Mode = ident.Mode;
                DSPdata.DeviceAr[id].strFirmwareVersion = ident.Firmware;
                DSPdata.DeviceAr[id].GroupCheck = ManageGroup.ReportedGroup(id, ident.GroupID);
                DSPdata.DeviceAr[id].LastAnswer = DateTime.Now;
                if (added)
                {
                    // Counted last: the poll reads the entries below DeviceCount from its own
                    // thread, so a new entry must be complete before it is counted.
                    DSPdata.DeviceCount++;
                }
                if (newModel)
                {
                    // Its channel data are the model's defaults until its scene is in.
                    LoadScene(id);
                }
            }
        }

        /// <summary>
        /// A whole scene into the device tables.
        /// </summary>
        private static void SetScene(int id, tag_Scene sc)
        {
            DSPdata.tag_DSPdevice dev = DSPdata.arrDevice[id];
            DSPdata.tag_Detail det = DSPdata.arrDetail[id];
            dev.InputData = sc.InputData;
            dev.OutputData = sc.OutputData;
            dev.AFS = sc.AFS;
            dev.GPO = sc.GPO;
            dev.devName = sc.Identity.Name;
            DSPdata.DeviceAr[id].strFirmwareVersion = sc.Identity.Firmware;
            dev.DSPstatus.sys_mute = sc.System.sys_mute;
            DSPdata.DeviceAr[id].GroupCheck = ManageGroup.ReportedGroup(id, sc.Identity.GroupID);
            DSPdata.DeviceAr[id].PanelEQenable = sc.System.PanelEQenable;
            det.Output_Dynamic_RMS = sc.Output_Dynamic_RMS;
            det.Output_Dynamic_Peak = sc.Output_Dynamic_Peak;
            det.PortInputAnalog = sc.PortInputAnalog;
            det.PortInputDigital = sc.PortInputDigital;
            det.PortOutputAnalog = sc.PortOutputAnalog;
            det.PortOutputDigital = sc.PortOutputDigital;
            det.Input_name = NameList(sc.InputData.Length, i => sc.InputData[i].name);
            det.Output_name = NameList(sc.OutputData.Length, i => sc.OutputData[i].name);
            det.Preset_name = new DSPdata.tag_name[sc.PresetNames.Length + 1];
            det.Preset_name[0] = new DSPdata.tag_name() { Name_String = sc.Preset.ToString("00") + (sc.Preset > 0 ? sc.PresetNames[sc.Preset - 1] : "") };
            for (int i = 0; i < sc.PresetNames.Length; i++)
            {
                det.Preset_name[i + 1] = new DSPdata.tag_name() { Name_String = sc.PresetNames[i] };
            }
            det.Detail_State = kSTATE.ON;
            DSPdata.tag_Response r = DSPdata.DeviceAr[id].Response;
            r.RESdetail++;
            r.DevResNameCount++;
            dev.SceneLoaded = (byte)(dev.SceneLoaded == 255 ? 1 : dev.SceneLoaded + 1);
        }

        private static DSPdata.tag_name[] NameList(int len, Func<int, char[]> name)
        {
            DSPdata.tag_name[] list = new DSPdata.tag_name[len];
            for (int i = 0; i < len; i++)
            {
                list[i] = new DSPdata.tag_name() { Name_String = trimChartoString(name(i)) };
            }
            return list;
        }

        /// <summary>
        /// A device acknowledged a command: the counters the editors poll rise, unless the
        /// answer is the echo of a local edit that is held back.
        /// </summary>
        private static void Answered(int id, RAW_CMD code, int ch)
        {
            IOside side = CommandSide(code);
            if (!FeedBackEnable && FeedBackEnableCount > 0 && side.ToString().ToUpper() == FeedBackResOnce)
            {
                FeedBackEnableCount--;
                FeedBackEnable = FeedBackEnableCount == 0;
                return;
            }
            DSPdata.tag_DeviceRes res = DSPdata.DeviceAr[id];
            res.REScmd = new tag_Device_RES((byte)code);
            res.Response.RESch = ch;
            res.Response.RESchl = side == IOside.Input || side == IOside.Output ? ManageDSP.GetChannelLink(new tag_module_header(id, ch, 0, side)) : new int[0];
            if (code == RAW_CMD.INPUT_NAME || code == RAW_CMD.OUTPUT_NAME)
            {
                res.Response.DevResNameCount++;
            }
            if (code == RAW_CMD.INPUT_GAIN)
            {
                res.Response.DevResInputGain++;
            }
            res.Response.RESupdate++;
        }

        #endregion
    }
}
