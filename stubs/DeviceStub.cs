// Stand-in for the DSP devices on the network: the real amplifiers and processors cannot be had
// here. It plays one or more devices on one UDP port, keeps each one's scene, applies every
// command to it and answers search, scene, FIR, level and status requests from that scene.
using System;
using System.Collections.Generic;
using System.Net;
using DSPcore.lib;
using static DSPcore.lib.BaseRawLib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPstub
{
    /// <summary>
    /// One played device: its scene, its FIR coefficients and its presets.
    /// </summary>
    public class StubDevice
    {
        public tag_Scene Scene = new tag_Scene();
        public float[][] FIR;
        public tag_Scene[] Presets;
        private int inNum;

        public StubDevice(int index, ushort modelID, byte subModel)
        {
            Device_Model model = ModelByID(modelID);
            inNum = model.Input_port;
            int outNum = model.Output_port;
            if (model.DeviceTYPE == Device_TYPE.DSTACK)
            {
                DstackModel dm = new DstackModel(subModel);
                inNum = dm.InputPort;
                outNum = dm.OutputPort;
            }
            Scene.Identity = new tag_Identity()
            {
                Name = model.ModelName + " " + (index + 1),
                MAC = "02:00:00:00:00:" + (index + 1).ToString("X2"),
                ModelID = modelID,
                SubModel = subModel,
                Firmware = "1.0." + index,
                Mode = DEV_MODE.ONLINE
            };
            Scene.InputData = DSPdata.NewArray<tag_InputData>(DSPdata.InputRecords(inNum));
            Scene.OutputData = DSPdata.NewArray<tag_OutputData>(outNum);
            for (int i = 0; i < inNum; i++)
            {
                Scene.InputData[i].name = ("IN " + (i + 1)).PadRight(16, '\0').ToCharArray();
                Scene.InputData[i].input_select = (byte)(i + 1);
                Scene.InputData[i].SendTO = outNum > 0 ? (UInt64)1 << (i % outNum) : 0;
            }
            for (int i = 0; i < outNum; i++)
            {
                Scene.OutputData[i].name = ("OUT " + (i + 1)).PadRight(16, '\0').ToCharArray();
                Scene.OutputData[i].input_select = (byte)(i + 1);
            }
            Scene.AFS = DSPdata.NewArray<tag_afs>(Math.Max(inNum, outNum));
            Scene.Output_Dynamic_RMS = DSPdata.NewArray<tag_dynamic>(outNum);
            Scene.Output_Dynamic_Peak = DSPdata.NewArray<tag_dynamic>(outNum);
            Scene.PortInputAnalog = DSPdata.NewArray<tag_port>(model.input_port_analog);
            Scene.PortInputDigital = DSPdata.NewArray<tag_port>(model.input_port_digital);
            Scene.PortOutputAnalog = DSPdata.NewArray<tag_port>(model.output_port_analog);
            Scene.PortOutputDigital = DSPdata.NewArray<tag_port>(model.output_port_digital);
            Scene.GPO = new byte[model.GPO];
            Scene.System.PanelEQenable = model.Panel_EQ > 0 ? kSTATE.ON : kSTATE.OFF;
            Scene.PresetNames = new string[16];
            Presets = new tag_Scene[17];
            for (int i = 0; i < Scene.PresetNames.Length; i++)
            {
                Scene.PresetNames[i] = "Preset " + (i + 1);
                Presets[i + 1] = TConvert.Clone(Scene);
            }
            Scene.Preset = 1;
            FIR = new float[outNum][];
            for (int i = 0; i < outNum; i++)
            {
                FIR[i] = new float[model.Output_FIR];
                if (model.Output_FIR > 0)
                {
                    FIR[i][0] = 1;
                }
            }
        }

        /// <summary>
        /// Levels as the device would meter them: a moving test signal on each input, through the
        /// stored gains, mutes and matrix to the outputs.
        /// </summary>
        public tag_Status Status()
        {
            Device_Model model = ModelByID(Scene.Identity.ModelID);
            int outNum = Scene.OutputData.Length;
            tag_Status st = new tag_Status();
            st.Level = DSPdata.NewLevel(model, inNum, outNum);
            double t = Environment.TickCount64 / 1000.0;
            double[] inLevel = new double[inNum];
            for (int i = 0; i < inNum; i++)
            {
                // In this stub the levels come from a sine wave of the clock, not from any audio
                // at the device's inputs. A real device meters the signal it actually receives.
                double source = 70 + 10 * Math.Sin(t * 2 + i);
                st.Level.HAlevel[i] = Clamp(source);
                inLevel[i] = Scene.InputData[i].Mute == (byte)kMUTE.DSP_MUTE ? 0 : source + Scene.InputData[i].gain / 100.0;
                st.Level.INPUT_AFLlevel[i] = Clamp(inLevel[i]);
            }
            for (int o = 0; o < outNum; o++)
            {
                tag_OutputData od = Scene.OutputData[o];
                double level = inNum == 0 ? 70 + 10 * Math.Sin(t * 2 + o) : 0;
                for (int i = 0; i < inNum; i++)
                {
                    if (TConvert.GetUBit(Scene.InputData[i].SendTO, (byte)o))
                    {
                        level = Math.Max(level, inLevel[i]);
                    }
                }
                st.Level.OUTPUT_PFLlevel[o] = Clamp(level);
                double afl = od.Mute == (byte)kMUTE.DSP_MUTE || Scene.System.sys_mute == kMUTE.DSP_MUTE ? 0 : level + od.Gain / 100.0;
                double limit = od.peak_limit.bypass == 0 ? afl - (96 + od.peak_limit.threshold) : 0;
                st.Level.OutputLimit[o] = Clamp(limit);
                st.Level.OUTPUT_AFLlevel[o] = Clamp(limit > 0 ? afl - limit : afl);
            }
            FillPorts(st.Level.INPUT_ANALOG_PORT_level, Scene.PortInputAnalog, t);
            FillPorts(st.Level.INPUT_DIGITAL_PORT_level, Scene.PortInputDigital, t);
            FillPorts(st.Level.OUTPUT_ANALOG_PORT_level, Scene.PortOutputAnalog, t);
            FillPorts(st.Level.OUTPUT_DIGITAL_PORT_level, Scene.PortOutputDigital, t);
            st.Status.sys_mute = Scene.System.sys_mute;
            st.Status.inMute = new byte[inNum];
            st.Status.outMute = new byte[outNum];
            st.Status.clip = new byte[outNum];
            st.Status.protec = new byte[outNum];
            st.Status.temp = new byte[outNum];
            for (int i = 0; i < inNum; i++)
            {
                st.Status.inMute[i] = Scene.InputData[i].Mute;
            }
            for (int o = 0; o < outNum; o++)
            {
                st.Status.outMute[o] = Scene.OutputData[o].Mute;
                st.Status.clip[o] = (byte)(st.Level.OUTPUT_AFLlevel[o] >= 96 ? 1 : 0);
            }
            st.Status.vac = 230;
            st.Status.vdc = 12.0 + 0.5 * Math.Sin(t / 10);
            st.GPI = new byte[model.GPI];
            return st;
        }

        private static void FillPorts(sbyte[] level, tag_port[] ports, double t)
        {
            for (int i = 0; i < level.Length && i < ports.Length; i++)
            {
                level[i] = ports[i].Mute == (byte)kMUTE.DSP_MUTE ? (sbyte)0 : Clamp(70 + 10 * Math.Sin(t + i) + ports[i].gain / 100.0);
            }
        }

        private static sbyte Clamp(double v)
        {
            return (sbyte)Math.Max(0, Math.Min(96, Math.Round(v)));
        }
    }

    /// <summary>
    /// The devices on one UDP port; a packet is for the device whose MAC it names.
    /// </summary>
    public class DeviceServer : StubServer
    {
        public List<StubDevice> Devices = new List<StubDevice>();

        public DeviceServer(int port, IList<(ushort model, byte sub)> models) : base(port)
        {
            for (int i = 0; i < models.Count; i++)
            {
                Devices.Add(new StubDevice(i, models[i].model, models[i].sub));
            }
        }

        public StubDevice Find(string mac)
        {
            return Devices.Find(d => d.Scene.Identity.MAC == mac);
        }

        protected override void Receive(tag_Packet p, IPEndPoint from)
        {
            if (p.Cmd == RAW_CMD.SEARCH)
            {
                foreach (StubDevice d in Devices)
                {
                    Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.SEARCH_ACK, Data = ToJson(d.Scene.Identity) });
                }
                return;
            }
            StubDevice dev = Find(p.MAC);
            if (dev != null)
            {
                lock (dev)
                {
                    Handle(dev, p, from);
                }
            }
        }

        private void Reply(IPEndPoint to, StubDevice d, tag_Packet p)
        {
            Reply(to, d.Scene.Identity.MAC, p);
        }

        private void Ack(IPEndPoint to, StubDevice d, tag_Packet p)
        {
            Reply(to, d, new tag_Packet() { Cmd = RAW_CMD.ACK, Code = (byte)p.Cmd, Ch = p.Ch });
        }

        /// <summary>
        /// Applies one command to the device's scene and answers it.
        /// </summary>
        private void Handle(StubDevice d, tag_Packet p, IPEndPoint from)
        {
            tag_Scene sc = d.Scene;
            switch (p.Cmd)
            {
                case RAW_CMD.SCENE_GET:
                case RAW_CMD.DETAIL_GET:
                    Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.SCENE, Data = ToJson(sc) });
                    return;
                case RAW_CMD.STATUS_GET:
                    Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.STATUS, Time = p.Time, Data = ToJson(d.Status()) });
                    return;
                case RAW_CMD.FIR_GET:
                    Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.FIR, Ch = p.Ch, Data = ToJson(d.FIR[p.Ch]) });
                    return;
                case RAW_CMD.IDENTIFY:
                    sc.System.Identify = p.Code;
                    return;
                case RAW_CMD.PRESET_RECALL:
                    RecallPreset(d, p.Code);
                    return;
                case RAW_CMD.PRESET_SAVE:
                    sc.PresetNames[p.Code - 1] = p.Data;
                    sc.Preset = p.Code;
                    d.Presets[p.Code] = TConvert.Clone(sc);
                    return;
                case RAW_CMD.FIRMWARE:
                    Firmware(d, p, from);
                    return;
                case RAW_CMD.GROUP_SET:
                    sc.Identity.GroupID = p.Code;
                    break;
                case RAW_CMD.SYS_MUTE:
                    sc.System.sys_mute = (kMUTE)p.Code;
                    break;
                case RAW_CMD.GPO:
                    sc.GPO = FromJson<byte[]>(p.Data);
                    break;
                case RAW_CMD.AMP_MODE:
                    sc.InputData[0].input_select = p.Code;
                    break;
                case RAW_CMD.DEVICE_NAME:
                    sc.Identity.Name = p.Data;
                    break;
                case RAW_CMD.OUTPUT_FIR:
                    d.FIR[p.Ch] = FromJson<float[]>(p.Data);
                    break;
                case RAW_CMD.SCENE_ALL:
                    tag_Scene all = FromJson<tag_Scene>(p.Data);
                    sc.InputData = all.InputData;
                    sc.OutputData = all.OutputData;
                    sc.AFS = all.AFS;
                    sc.Output_Dynamic_RMS = all.Output_Dynamic_RMS;
                    sc.Output_Dynamic_Peak = all.Output_Dynamic_Peak;
                    break;
                default:
                    object rec = SceneRecord(sc, p.Target, p.Ch);
                    if (rec == null)
                    {
                        return;
                    }
                    ApplyPatch(rec, p.Data);
                    break;
            }
            Ack(from, d, p);
        }

        /// <summary>
        /// A stored preset becomes the scene; the device keeps its identity and presets.
        /// </summary>
        private static void RecallPreset(StubDevice d, byte number)
        {
            if (number < 1 || number >= d.Presets.Length)
            {
                return;
            }
            tag_Scene sc = TConvert.Clone(d.Presets[number]);
            sc.Identity = d.Scene.Identity;
            sc.System = d.Scene.System;
            sc.PresetNames = d.Scene.PresetNames;
            sc.Preset = number;
            d.Scene = sc;
        }

        /// <summary>
        /// Firmware blocks: the device reports UPDATE while they come, then ENDREBOOT, then a second later
        /// comes back ONLINE with the next firmware version.
        /// </summary>
        private void Firmware(StubDevice d, tag_Packet p, IPEndPoint from)
        {
            // This stub never reads the firmware block in p.Data. Each packet only reports UPDATE,
            // and the packet with Code 1 ends the update by bumping the middle version number. A
            // real device takes in the image it is sent.
            d.Scene.Identity.Mode = DEV_MODE.UPDATE;
            Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.FIRMWARE_STATE, Code = (byte)DEV_MODE.UPDATE });
            if (p.Code == 1)
            {
                d.Scene.Identity.Mode = DEV_MODE.ENDREBOOT;
                Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.FIRMWARE_STATE, Code = (byte)DEV_MODE.ENDREBOOT });
                string[] ver = d.Scene.Identity.Firmware.Split('.');
                d.Scene.Identity.Firmware = ver[0] + "." + (int.Parse(ver[1]) + 1) + "." + ver[2];
                System.Threading.Tasks.Task.Delay(1000).ContinueWith(t =>
                {
                    d.Scene.Identity.Mode = DEV_MODE.ONLINE;
                    Reply(from, d, new tag_Packet() { Cmd = RAW_CMD.FIRMWARE_STATE, Code = (byte)DEV_MODE.ONLINE });
                });
            }
        }
    }
}
