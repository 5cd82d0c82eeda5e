using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using static DSPcore.lib.BaseRawLib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    /// <summary>
    /// Every command the editors send. A command reads the value the caller stored in the
    /// device table (DeviceID) or the group table (GroupID above 0) and sends it: to the device,
    /// or to every member of the group, whose own store takes the same value. Toggles (mute,
    /// phase, bypass) flip the stored value first.
    /// </summary>
    public static class ManageDSP
    {
        #region Stores

        private static bool IsInput(tag_module_header hdr)
        {
            return hdr.IOside == IOside.Input || hdr.IOside == IOside.INPUT_DSP;
        }

        public static tag_InputData[] InputStore(tag_module_header hdr)
        {
            return hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].InputData : DSPdata.arrDevice[hdr.DeviceID].InputData;
        }

        public static tag_OutputData[] OutputStore(tag_module_header hdr)
        {
            return hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].OutputData : DSPdata.arrDevice[hdr.DeviceID].OutputData;
        }

        /// <summary>
        /// A scene record of a device (group 0) or group, by the name the device uses for it.
        /// </summary>
        public static object LocalRecord(int dev, int group, string target, int ch)
        {
            Array arr;
            if (group > 0)
            {
                ManageGroup.tag_Group g = ManageGroup.arrGroupDevice[group];
                arr = target == "InputData" ? g.InputData : target == "OutputData" ? g.OutputData : target == "AFS" ? g.AFS :
                    target == "Output_Dynamic_RMS" ? g.Output_Dynamic_RMS : target == "Output_Dynamic_Peak" ? g.Output_Dynamic_Peak : null;
            }
            else
            {
                DSPdata.tag_DSPdevice d = DSPdata.arrDevice[dev];
                DSPdata.tag_Detail det = DSPdata.arrDetail[dev];
                arr = target == "InputData" ? d.InputData : target == "OutputData" ? d.OutputData : target == "AFS" ? d.AFS :
                    target == "Output_Dynamic_RMS" ? det.Output_Dynamic_RMS : target == "Output_Dynamic_Peak" ? det.Output_Dynamic_Peak :
                    target == "PortInputAnalog" ? det.PortInputAnalog : target == "PortInputDigital" ? det.PortInputDigital :
                    target == "PortOutputAnalog" ? det.PortOutputAnalog : target == "PortOutputDigital" ? det.PortOutputDigital : null;
            }
            return arr != null && ch >= 0 && ch < arr.Length ? arr.GetValue(ch) : null;
        }

        /// <summary>
        /// The devices a command for this header goes to: the device, or the group's members that
        /// are known.
        /// </summary>
        public static List<int> Targets(tag_module_header hdr)
        {
            List<int> list = new List<int>();
            if (hdr.GroupID > 0)
            {
                ManageGroup.tag_Group g = ManageGroup.arrGroupDevice[hdr.GroupID];
                for (int i = 0; i < g.MemberCount; i++)
                {
                    int id = DSPdata.SearchIDFromMAC(g.MemberData[i].MACstring);
                    if (id >= 0)
                    {
                        list.Add(id);
                    }
                }
            }
            else
            {
                list.Add(hdr.DeviceID);
            }
            return list;
        }

        /// <summary>
        /// Sends fields of a stored record; members of a group store them too.
        /// </summary>
        private static void SendRecord(tag_module_header hdr, RAW_CMD code, string target, int ch, params string[] fields)
        {
            object rec = LocalRecord(hdr.DeviceID, hdr.GroupID, target, ch);
            if (rec == null)
            {
                return;
            }
            string patch = MakePatch(rec, fields);
            foreach (int id in Targets(hdr))
            {
                if (hdr.GroupID > 0)
                {
                    object member = LocalRecord(id, 0, target, ch);
                    if (member != null)
                    {
                        ApplyPatch(member, patch);
                    }
                }
                ConnDSP.SendTo(id, new tag_Packet() { Cmd = code, Target = target, Ch = ch, Data = patch });
            }
        }

        /// <summary>
        /// SendRecord for the header's channel and every channel linked to it.
        /// </summary>
        private static void SendLinked(tag_module_header hdr, RAW_CMD code, string target, params string[] fields)
        {
            SendRecord(hdr, code, target, hdr.chindex, fields);
            foreach (int ch in GetChannelLink(hdr))
            {
                SendRecord(hdr, code, target, ch, fields);
            }
        }

        private static void SendSystem(tag_module_header hdr, RAW_CMD code, byte value, string data)
        {
            foreach (int id in Targets(hdr))
            {
                ConnDSP.SendTo(id, new tag_Packet() { Cmd = code, Code = value, Data = data });
            }
        }

        #endregion

        #region Links

        /// <summary>
        /// The other channels of the same side that share this channel's link group.
        /// </summary>
        public static int[] GetChannelLink(tag_module_header hdr)
        {
            byte[] links;
            if (IsInput(hdr))
            {
                tag_InputData[] st = InputStore(hdr);
                links = new byte[st.Length];
                for (int i = 0; i < st.Length; i++) links[i] = st[i].Link;
            }
            else
            {
                tag_OutputData[] st = OutputStore(hdr);
                links = new byte[st.Length];
                for (int i = 0; i < st.Length; i++) links[i] = st[i].Link;
            }
            List<int> list = new List<int>();
            if (hdr.chindex < links.Length && links[hdr.chindex] != 0)
            {
                for (int i = 0; i < links.Length; i++)
                {
                    if (i != hdr.chindex && links[i] == links[hdr.chindex])
                    {
                        list.Add(i);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Puts an output in link group link (0: unlinked).
        /// </summary>
        public static void OUTPUT_LINK(tag_module_header hdr, int link)
        {
            hdr.IOside = IOside.Output;
            LinkChannel(hdr, link, false);
        }

        /// <summary>
        /// Links channels. With pair false, the header's channel joins group link (0 leaves) and
        /// takes the settings of a channel already in it. With pair true, the channels form one
        /// pair and link is the 1-based channel whose settings the other takes (0 unlinks the
        /// pair).
        /// </summary>
        public static void OUTPUT_LINK_PARAM(tag_module_header hdr, int link, bool pair)
        {
            hdr.IOside = IOside.Output;
            LinkChannel(hdr, link, pair);
        }

        public static void INPUT_LINK_PARAM(tag_module_header hdr, int link, bool pair)
        {
            hdr.IOside = IOside.Input;
            LinkChannel(hdr, link, pair);
        }

        /// <summary>
        /// Sets an output's link group as the device's own link buttons do: no settings are
        /// copied.
        /// </summary>
        public static void LINK_SEND(tag_module_header hdr, byte link)
        {
            hdr.IOside = IOside.Output;
            OutputStore(hdr)[hdr.chindex].Link = link;
            SendRecord(hdr, RAW_CMD.OUTPUT_LINK, "OutputData", hdr.chindex, "Link");
        }

        private static void LinkChannel(tag_module_header hdr, int link, bool pair)
        {
            bool input = IsInput(hdr);
            string target = input ? "InputData" : "OutputData";
            RAW_CMD code = input ? RAW_CMD.INPUT_LINK : RAW_CMD.OUTPUT_LINK;
            int count = input ? InputStore(hdr).Length : OutputStore(hdr).Length;
            List<int> chs = new List<int>();
            int source = -1;
            if (pair)
            {
                int first = hdr.chindex - hdr.chindex % 2;
                for (int ch = first; ch < first + 2 && ch < count; ch++)
                {
                    chs.Add(ch);
                }
                source = link > 0 ? link - 1 : -1;
                link = link > 0 ? first / 2 + 1 : 0;
            }
            else
            {
                chs.Add(hdr.chindex);
                for (int ch = 0; ch < count && link > 0; ch++)
                {
                    if (ch != hdr.chindex && GetLink(hdr, ch) == link)
                    {
                        source = ch;
                        break;
                    }
                }
            }
            foreach (int ch in chs)
            {
                if (source >= 0 && ch != source)
                {
                    CopyChannelSettings(hdr, source, ch);
                    tag_module_header h = hdr;
                    h.chindex = ch;
                    SendChannel(h);
                }
                SetLink(hdr, ch, (byte)link);
                SendRecord(hdr, code, target, ch, "Link");
            }
        }

        private static byte GetLink(tag_module_header hdr, int ch)
        {
            return IsInput(hdr) ? InputStore(hdr)[ch].Link : OutputStore(hdr)[ch].Link;
        }

        private static void SetLink(tag_module_header hdr, int ch, byte link)
        {
            if (IsInput(hdr))
            {
                InputStore(hdr)[ch].Link = link;
            }
            else
            {
                OutputStore(hdr)[ch].Link = link;
            }
        }

        /// <summary>
        /// Channel settings (not name, link or routing) from one channel to another.
        /// </summary>
        private static void CopyChannelSettings(tag_module_header hdr, int from, int to)
        {
            ApplyPatch(ChannelRecord(hdr, to), MakePatch(ChannelRecord(hdr, from), SettingFields(hdr)));
        }

        /// <summary>
        /// The fields of a channel's settings: all but its name, link and routing.
        /// </summary>
        private static string[] SettingFields(tag_module_header hdr)
        {
            if (IsInput(hdr))
            {
                return new string[] { "gain", "Mute", "pol", "EQ", "EQbypass", "GEQ", "GEQbypass", "delay" };
            }
            return new string[] { "Gain", "Mute", "pol", "FirBypass", "EQ", "EQbypass", "GEQ", "GEQbypass", "delay", "xover", "peak_limit", "rms_limit" };
        }

        /// <summary>
        /// Channel ch of the header's side, in the header's store.
        /// </summary>
        private static object ChannelRecord(tag_module_header hdr, int ch)
        {
            return IsInput(hdr) ? (object)InputStore(hdr)[ch] : OutputStore(hdr)[ch];
        }

        #endregion

        #region Channel parameters

        public static void GAIN_SEND(tag_module_header hdr)
        {
            if (IsInput(hdr))
            {
                SendLinked(hdr, RAW_CMD.INPUT_GAIN, "InputData", "gain");
            }
            else
            {
                OUTPUT_GAIN(hdr);
            }
        }

        public static void OUTPUT_GAIN(tag_module_header hdr)
        {
            hdr.IOside = IOside.Output;
            SendLinked(hdr, RAW_CMD.OUTPUT_GAIN, "OutputData", "Gain");
        }

        /// <summary>
        /// Mute and polarity toggles: the channel's value (0 or 1) flips, its linked channels
        /// take the same, and all are sent.
        /// </summary>
        private static void Toggle(tag_module_header hdr, string field, RAW_CMD code)
        {
            string target = IsInput(hdr) ? "InputData" : "OutputData";
            object rec = LocalRecord(hdr.DeviceID, hdr.GroupID, target, hdr.chindex);
            FieldInfo f = rec.GetType().GetField(field);
            byte v = (byte)((byte)f.GetValue(rec) == 0 ? 1 : 0);
            f.SetValue(rec, v);
            foreach (int ch in GetChannelLink(hdr))
            {
                f.SetValue(LocalRecord(hdr.DeviceID, hdr.GroupID, target, ch), v);
            }
            SendLinked(hdr, code, target, field);
        }

        public static void INPUT_MUTE(tag_module_header hdr)
        {
            hdr.IOside = IOside.Input;
            Toggle(hdr, "Mute", RAW_CMD.INPUT_MUTE);
        }

        public static void OUTPUT_MUTE(tag_module_header hdr)
        {
            hdr.IOside = IOside.Output;
            Toggle(hdr, "Mute", RAW_CMD.OUTPUT_MUTE);
        }

        public static void INPUT_PHASE(tag_module_header hdr)
        {
            hdr.IOside = IOside.Input;
            Toggle(hdr, "pol", RAW_CMD.INPUT_PHASE);
        }

        public static void OUTPUT_PHASE(tag_module_header hdr)
        {
            hdr.IOside = IOside.Output;
            Toggle(hdr, "pol", RAW_CMD.OUTPUT_PHASE);
        }

        /// <summary>
        /// Channel names: stored padded in the channel record and plain in the detail table.
        /// </summary>
        public static void INPUT_STRIP(tag_module_header hdr, string name)
        {
            hdr.IOside = IOside.Input;
            SET_CHANNEL_STRIP(hdr, name);
        }

        public static void OUTPUT_STRIP(tag_module_header hdr, string name)
        {
            hdr.IOside = IOside.Output;
            SET_CHANNEL_STRIP(hdr, name);
        }

        public static void SET_CHANNEL_STRIP(tag_module_header hdr, string name)
        {
            char[] padded = new char[16];
            name.CopyTo(0, padded, 0, Math.Min(name.Length, padded.Length));
            bool input = IsInput(hdr);
            if (input)
            {
                InputStore(hdr)[hdr.chindex].name = padded;
            }
            else
            {
                OutputStore(hdr)[hdr.chindex].name = padded;
            }
            foreach (int id in Targets(hdr))
            {
                DSPdata.tag_name[] names = input ? DSPdata.arrDetail[id].Input_name : DSPdata.arrDetail[id].Output_name;
                if (hdr.chindex < names.Length)
                {
                    names[hdr.chindex].Name_String = trimChartoString(padded);
                }
            }
            SendRecord(hdr, input ? RAW_CMD.INPUT_NAME : RAW_CMD.OUTPUT_NAME, input ? "InputData" : "OutputData", hdr.chindex, "name");
        }

        /// <summary>
        /// Source of an input (or of an output on models whose outputs pick a source), 1-based.
        /// </summary>
        public static void INPUT_SOURCE(tag_module_header hdr, byte sel)
        {
            if (hdr.IOside == IOside.Output)
            {
                OutputStore(hdr)[hdr.chindex].input_select = sel;
                SendRecord(hdr, RAW_CMD.OUTPUT_SOURCE, "OutputData", hdr.chindex, "input_select");
            }
            else
            {
                InputStore(hdr)[hdr.chindex].input_select = sel;
                SendRecord(hdr, RAW_CMD.INPUT_SOURCE, "InputData", hdr.chindex, "input_select");
            }
        }

        /// <summary>
        /// Matrix: mask holds the outputs input dspIn feeds.
        /// </summary>
        public static void OUTPUT_MATRIX(tag_module_header hdr, UInt64 mask, int dspIn, int dspOut, bool on)
        {
            InputStore(hdr)[dspIn].SendTO = mask;
            SendRecord(hdr, RAW_CMD.OUTPUT_MATRIX, "InputData", dspIn, "SendTO");
        }

        /// <summary>
        /// Port routing: mask holds the ports output dspOut feeds.
        /// </summary>
        public static void OUTPUT_SEND_PORT(tag_module_header hdr, UInt64 mask, int dspOut, int port, bool on)
        {
            OutputStore(hdr)[dspOut].SendTO = mask;
            SendRecord(hdr, RAW_CMD.OUTPUT_PORT, "OutputData", dspOut, "SendTO");
        }

        public static void SEND_EQ(tag_module_header hdr, int band, EQ_CMD cmd)
        {
            bool geq = cmd == EQ_CMD.GEQ_GAIN || cmd == EQ_CMD.GEQ_BYPASS;
            if (IsInput(hdr))
            {
                SendLinked(hdr, geq ? RAW_CMD.INPUT_GEQ : RAW_CMD.INPUT_EQ, "InputData", geq ? "GEQ" : "EQ", geq ? "GEQbypass" : "EQbypass");
            }
            else
            {
                SendLinked(hdr, geq ? RAW_CMD.OUTPUT_GEQ : RAW_CMD.OUTPUT_EQ, "OutputData", geq ? "GEQ" : "EQ", geq ? "GEQbypass" : "EQbypass");
            }
        }

        public static void OUTPUT_XOVER(tag_module_header hdr, EQ_CMD cmd)
        {
            hdr.IOside = IOside.Output;
            SendLinked(hdr, RAW_CMD.OUTPUT_XOVER, "OutputData", "xover");
        }

        public static void DELAY_SEND(tag_module_header hdr)
        {
            if (IsInput(hdr))
            {
                SendLinked(hdr, RAW_CMD.INPUT_DELAY, "InputData", "delay");
            }
            else
            {
                SendLinked(hdr, RAW_CMD.OUTPUT_DELAY, "OutputData", "delay");
            }
        }

        /// <summary>
        /// Peak and RMS limiters of an output. enable toggles the RMS limiter first.
        /// </summary>
        public static void OUTPUT_LIMIT(tag_module_header hdr, Limiter_Param_Type param)
        {
            hdr.IOside = IOside.Output;
            switch (param)
            {
                case Limiter_Param_Type.enable:
                    byte v = (byte)(OutputStore(hdr)[hdr.chindex].rms_limit.bypass == 0 ? 1 : 0);
                    OutputStore(hdr)[hdr.chindex].rms_limit.bypass = v;
                    foreach (int ch in GetChannelLink(hdr)) OutputStore(hdr)[ch].rms_limit.bypass = v;
                    SendLinked(hdr, RAW_CMD.OUTPUT_LIMIT, "OutputData", "rms_limit");
                    break;
                case Limiter_Param_Type.Threshold:
                case Limiter_Param_Type.time_constant:
                case Limiter_Param_Type.decay:
                case Limiter_Param_Type.rmsAll:
                    SendLinked(hdr, RAW_CMD.OUTPUT_LIMIT, "OutputData", "rms_limit");
                    break;
                default:
                    SendLinked(hdr, RAW_CMD.OUTPUT_LIMIT, "OutputData", "peak_limit");
                    break;
            }
        }

        /// <summary>
        /// A dynamics block (RMS or peak) of an output.
        /// </summary>
        public static void OUTPUT_DYNAMIC(tag_module_header hdr, LimiterType type)
        {
            hdr.IOside = IOside.Output;
            SendLinked(hdr, RAW_CMD.OUTPUT_DYNAMIC, type == LimiterType.RMS ? "Output_Dynamic_RMS" : "Output_Dynamic_Peak",
                "bypass", "threshold", "ratio", "attack", "hold", "release", "knee", "type");
        }

        /// <summary>
        /// Pitch shift: BYPASS toggles the stored bypass first.
        /// </summary>
        public static void PITCH_SHIFT(tag_module_header hdr, Pitch_ShiftCmd cmd)
        {
            tag_afs[] afs = hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].AFS : DSPdata.arrDevice[hdr.DeviceID].AFS;
            if (cmd == Pitch_ShiftCmd.PITCHSHIFT_BYPASS)
            {
                afs[hdr.chindex].bypass = (byte)(afs[hdr.chindex].bypass == 0 ? 1 : 0);
            }
            SendRecord(hdr, RAW_CMD.PITCH_SHIFT, "AFS", hdr.chindex, "val", "bypass");
        }

        /// <summary>
        /// FIR bypass of an output and its linked outputs; BYPASS_NONE toggles it.
        /// </summary>
        public static void FIR_SEND(tag_module_header hdr, kBYPASS bypass)
        {
            hdr.IOside = IOside.Output;
            tag_OutputData[] st = OutputStore(hdr);
            byte v = bypass == kBYPASS.BYPASS_NONE ? (byte)(st[hdr.chindex].FirBypass == 0 ? 1 : 0) : (byte)bypass;
            st[hdr.chindex].FirBypass = v;
            foreach (int ch in GetChannelLink(hdr)) st[ch].FirBypass = v;
            OUTPUT_FIR_BYPASS(hdr);
        }

        public static void OUTPUT_FIR_BYPASS(tag_module_header hdr)
        {
            hdr.IOside = IOside.Output;
            SendLinked(hdr, RAW_CMD.OUTPUT_FIR_BYPASS, "OutputData", "FirBypass");
        }

        /// <summary>
        /// The stored FIR coefficients of an output and its linked outputs.
        /// </summary>
        public static void OUTPUT_FIR_SEND(tag_module_header hdr)
        {
            hdr.IOside = IOside.Output;
            List<int> chs = new List<int>(GetChannelLink(hdr));
            chs.Insert(0, hdr.chindex);
            DSPdata.tag_FIRdata fir = hdr.GroupID > 0 ? ManageGroup.arrFIRgroupData[hdr.GroupID] : DSPdata.arrFIRdata[hdr.DeviceID];
            foreach (int ch in chs)
            {
                string data = ToJson(fir.OutputFIRdata[ch].fir_coefs);
                foreach (int id in Targets(hdr))
                {
                    if (hdr.GroupID > 0)
                    {
                        DSPdata.arrFIRdata[id].OutputFIRdata[ch].fir_coefs = (float[])fir.OutputFIRdata[ch].fir_coefs.Clone();
                    }
                    ConnDSP.SendTo(id, new tag_Packet() { Cmd = RAW_CMD.OUTPUT_FIR, Ch = ch, Data = data });
                }
            }
        }

        /// <summary>
        /// A physical port (gain, mute, phase, link), by the port side in the header.
        /// </summary>
        public static void PORT_SEND(tag_module_header hdr)
        {
            RAW_CMD code;
            string target;
            switch (hdr.IOside)
            {
                case IOside.INPUT_DIGITAL: code = RAW_CMD.PORT_INPUT_DIGITAL; target = "PortInputDigital"; break;
                case IOside.OUTPUT_ANALOG: code = RAW_CMD.PORT_OUTPUT_ANALOG; target = "PortOutputAnalog"; break;
                case IOside.OUTPUT_DIGITAL: code = RAW_CMD.PORT_OUTPUT_DIGITAL; target = "PortOutputDigital"; break;
                default: code = RAW_CMD.PORT_INPUT_ANALOG; target = "PortInputAnalog"; break;
            }
            hdr.GroupID = 0;
            SendRecord(hdr, code, target, hdr.chindex, "gain", "Mute", "Phase", "Link");
        }

        #endregion

        #region Device

        public static void SYS_MUTE(int DeviceID)
        {
            DSPdata.tag_status st = DSPdata.arrDevice[DeviceID].DSPstatus;
            st.sys_mute = st.sys_mute == kMUTE.DSP_MUTE ? kMUTE.DSP_UNMUTE : kMUTE.DSP_MUTE;
            SendSystem(new tag_module_header(DeviceID), RAW_CMD.SYS_MUTE, (byte)st.sys_mute, "");
        }

        public static void SYS_SEND_GPO(int DeviceID)
        {
            SendSystem(new tag_module_header(DeviceID), RAW_CMD.GPO, 0, ToJson(DSPdata.arrDevice[DeviceID].GPO));
        }

        /// <summary>
        /// Amplifier input mode of the device or of every group member; the device keeps it as
        /// input 1's selector, which every model has (DSPdata.InputRecords).
        /// </summary>
        public static void AMP_MODE(tag_module_header hdr, InputMode mode)
        {
            foreach (int id in Targets(hdr))
            {
                if (hdr.GroupID > 0)
                {
                    DSPdata.arrDevice[id].InputData[0].input_select = (byte)mode;
                }
            }
            SendSystem(hdr, RAW_CMD.AMP_MODE, (byte)mode, "");
        }

        public static void SET_DEVICE_NAME(tag_module_header hdr, string name)
        {
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].SetGroupName(name);
                return;
            }
            DSPdata.arrDevice[hdr.DeviceID].devName = name;
            SendSystem(hdr, RAW_CMD.DEVICE_NAME, 0, name);
        }

        public static void SetDSPgroup(int DeviceID, int GroupID)
        {
            SendSystem(new tag_module_header(DeviceID), RAW_CMD.GROUP_SET, (byte)GroupID, "");
        }

        /// <summary>
        /// All channel data of the header's group (or device) to device hdr.DeviceID, which
        /// stores it as its own.
        /// </summary>
        public static void SendCurrentDataToDevice(tag_module_header hdr)
        {
            tag_Scene sc = new tag_Scene();
            if (hdr.GroupID > 0)
            {
                ManageGroup.tag_Group g = ManageGroup.arrGroupDevice[hdr.GroupID];
                sc.InputData = g.InputData; sc.OutputData = g.OutputData; sc.AFS = g.AFS;
                sc.Output_Dynamic_RMS = g.Output_Dynamic_RMS; sc.Output_Dynamic_Peak = g.Output_Dynamic_Peak;
                DSPdata.arrDevice[hdr.DeviceID].InputData = TConvert.Clone(g.InputData);
                DSPdata.arrDevice[hdr.DeviceID].OutputData = TConvert.Clone(g.OutputData);
                DSPdata.arrDevice[hdr.DeviceID].AFS = TConvert.Clone(g.AFS);
                DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS = TConvert.Clone(g.Output_Dynamic_RMS);
                DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak = TConvert.Clone(g.Output_Dynamic_Peak);
            }
            else
            {
                DSPdata.tag_DSPdevice d = DSPdata.arrDevice[hdr.DeviceID];
                sc.InputData = d.InputData; sc.OutputData = d.OutputData; sc.AFS = d.AFS;
                sc.Output_Dynamic_RMS = DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS;
                sc.Output_Dynamic_Peak = DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak;
            }
            ConnDSP.SendTo(hdr.DeviceID, new tag_Packet() { Cmd = RAW_CMD.SCENE_ALL, Data = ToJson(sc) });
        }

        /// <summary>
        /// Presets on the device: recall loads preset number into the scene, which is then read
        /// again; save stores the scene under number and name.
        /// </summary>
        public static void PRESET_RECALL(int DeviceID, int number)
        {
            ConnDSP.SendTo(DeviceID, new tag_Packet() { Cmd = RAW_CMD.PRESET_RECALL, Code = (byte)number });
            ConnDSP.LoadScene(DeviceID);
        }

        public static void PRESET_SAVE(int DeviceID, int number, string name)
        {
            ConnDSP.SendTo(DeviceID, new tag_Packet() { Cmd = RAW_CMD.PRESET_SAVE, Code = (byte)number, Data = name });
            ConnDSP.GetDetail(DeviceID, false);
        }

        #endregion

        #region Copy, paste, reset and files

        /// <summary>
        /// The copy buffer of the EQ tools: one part (a crossover side, the EQ or the GEQ) of a
        /// channel, as the fields of that part.
        /// </summary>
        public class tag_DSP_Param
        {
            public MODULE_TYPE Part;
            public string Data;
            public bool HPF_enable;
            public bool LPF_enable;
        }

        public static tag_DSP_Param tmp_DSP_Param = new tag_DSP_Param();

        private static string[] PartFields(MODULE_TYPE part)
        {
            switch (part)
            {
                case MODULE_TYPE.HPF: return new string[] { "HPFfreq", "HPFtype", "HPFbypass" };
                case MODULE_TYPE.LPF: return new string[] { "LPFfreq", "LPFtype", "LPFbypass" };
                case MODULE_TYPE.MOD_GEQ: return new string[] { "GEQ", "GEQbypass" };
                default: return new string[] { "EQ", "EQbypass" };
            }
        }

        /// <summary>
        /// The record a part lives in: the output's crossover for HPF and LPF, else the channel.
        /// </summary>
        private static object PartRecord(tag_module_header hdr, MODULE_TYPE part)
        {
            if (part == MODULE_TYPE.HPF || part == MODULE_TYPE.LPF)
            {
                return OutputStore(hdr)[hdr.chindex].xover;
            }
            return ChannelRecord(hdr, hdr.chindex);
        }

        /// <summary>
        /// A part's fields into the channel and its linked channels, then sent.
        /// </summary>
        private static void SetPart(tag_module_header hdr, MODULE_TYPE part, string data)
        {
            if (part == MODULE_TYPE.HPF || part == MODULE_TYPE.LPF)
            {
                hdr.IOside = IOside.Output;
            }
            ApplyPatch(PartRecord(hdr, part), data);
            foreach (int ch in GetChannelLink(hdr))
            {
                tag_module_header h = hdr;
                h.chindex = ch;
                ApplyPatch(PartRecord(h, part), data);
            }
            if (part == MODULE_TYPE.HPF || part == MODULE_TYPE.LPF)
            {
                OUTPUT_XOVER(hdr, part == MODULE_TYPE.HPF ? EQ_CMD.XOVER_HPF_FREQ : EQ_CMD.XOVER_LPF_FREQ);
            }
            else
            {
                SEND_EQ(hdr, 0, part == MODULE_TYPE.MOD_GEQ ? EQ_CMD.GEQ_GAIN : EQ_CMD.EQ_ALL);
            }
        }

        public static void CopyPart(tag_module_header hdr, MODULE_TYPE part)
        {
            tmp_DSP_Param.Part = part;
            tmp_DSP_Param.Data = MakePatch(PartRecord(hdr, part), PartFields(part));
            tmp_DSP_Param.HPF_enable = part == MODULE_TYPE.HPF;
            tmp_DSP_Param.LPF_enable = part == MODULE_TYPE.LPF;
        }

        /// <summary>
        /// The copied part into the same part of this channel; nothing when another part was
        /// copied.
        /// </summary>
        public static void PastePart(tag_module_header hdr, MODULE_TYPE part)
        {
            if (tmp_DSP_Param.Data != null && tmp_DSP_Param.Part == part)
            {
                SetPart(hdr, part, tmp_DSP_Param.Data);
            }
        }

        public static void SavePartFile(tag_module_header hdr, MODULE_TYPE part, string path)
        {
            File.WriteAllText(path, MakePatch(PartRecord(hdr, part), PartFields(part)));
        }

        public static void LoadPartFile(tag_module_header hdr, MODULE_TYPE part, string path)
        {
            SetPart(hdr, part, File.ReadAllText(path));
        }

        /// <summary>
        /// An output's FIR coefficients to a text file, one per line, and back (the format the
        /// FIR window imports).
        /// </summary>
        public static void SaveFIRFile(tag_module_header hdr, string path)
        {
            DSPdata.tag_FIRdata fir = hdr.GroupID > 0 ? ManageGroup.arrFIRgroupData[hdr.GroupID] : DSPdata.arrFIRdata[hdr.DeviceID];
            List<string> lines = new List<string>();
            foreach (float c in fir.OutputFIRdata[hdr.chindex].fir_coefs)
            {
                lines.Add(c.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }
            File.WriteAllLines(path, lines);
        }

        public static void LoadFIRFile(tag_module_header hdr, string path)
        {
            DSPdata.tag_FIRdata fir = hdr.GroupID > 0 ? ManageGroup.arrFIRgroupData[hdr.GroupID] : DSPdata.arrFIRdata[hdr.DeviceID];
            List<float> coefs = new List<float>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim() != "")
                {
                    coefs.Add(float.Parse(line, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            hdr.IOside = IOside.Output;
            fir.OutputFIRdata[hdr.chindex].fir_coefs = coefs.ToArray();
            foreach (int ch in GetChannelLink(hdr))
            {
                fir.OutputFIRdata[ch].fir_coefs = coefs.ToArray();
            }
            OUTPUT_FIR_SEND(hdr);
        }

        public static void SaveChannelFile(tag_module_header hdr, string path)
        {
            File.WriteAllText(path, ToJson(ChannelRecord(hdr, hdr.chindex)));
        }

        /// <summary>
        /// The settings of a channel file (not its name, link or routing) into the channel, then
        /// sent.
        /// </summary>
        public static void LoadChannelFile(tag_module_header hdr, string path)
        {
            string json = File.ReadAllText(path);
            object file = IsInput(hdr) ? (object)FromJson<tag_InputData>(json) : FromJson<tag_OutputData>(json);
            ApplyPatch(ChannelRecord(hdr, hdr.chindex), MakePatch(file, SettingFields(hdr)));
            SendChannel(hdr);
        }

        /// <summary>
        /// The EQ bands of every channel of one side (hdr.IOside) to a file, and back.
        /// </summary>
        public static void SaveEQFile(tag_module_header hdr, string path)
        {
            List<tag_eq_band[]> eq = new List<tag_eq_band[]>();
            if (IsInput(hdr))
            {
                foreach (tag_InputData d in InputStore(hdr)) eq.Add(d.EQ);
            }
            else
            {
                foreach (tag_OutputData d in OutputStore(hdr)) eq.Add(d.EQ);
            }
            File.WriteAllText(path, ToJson(eq));
        }

        public static void LoadEQFile(tag_module_header hdr, string path)
        {
            List<tag_eq_band[]> eq = FromJson<List<tag_eq_band[]>>(File.ReadAllText(path));
            bool input = IsInput(hdr);
            int count = input ? InputStore(hdr).Length : OutputStore(hdr).Length;
            for (int ch = 0; ch < count && ch < eq.Count; ch++)
            {
                if (input)
                {
                    InputStore(hdr)[ch].EQ = eq[ch];
                }
                else
                {
                    OutputStore(hdr)[ch].EQ = eq[ch];
                }
                SendRecord(hdr, input ? RAW_CMD.INPUT_EQ : RAW_CMD.OUTPUT_EQ, input ? "InputData" : "OutputData", ch, "EQ");
            }
        }

        /// <summary>
        /// Every setting of one channel.
        /// </summary>
        private static void SendChannel(tag_module_header hdr)
        {
            bool input = IsInput(hdr);
            SendRecord(hdr, input ? RAW_CMD.INPUT_CHANNEL : RAW_CMD.OUTPUT_CHANNEL, input ? "InputData" : "OutputData", hdr.chindex, SettingFields(hdr));
        }

        #endregion
    }
}
