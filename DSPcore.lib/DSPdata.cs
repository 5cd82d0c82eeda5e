/*
 * Holds one record per device in four parallel tables of MaxDevice entries, all indexed by
 * DeviceID. NewTable fills every slot in advance, so lookups never meet null entries even past
 * DeviceCount. SetModel sizes a device's channel, status, level, name, port and FIR arrays to its
 * model; for a DSTACK, the submodel sets the channel counts. The lookups treat a header with
 * GroupID above 0 as a group in ManageGroup.arrGroupDevice and otherwise read the device table.
 * Clear replaces all four tables with fresh ones.
 */
using System;
using System.Collections.Generic;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    /// <summary>
    /// The device tables, indexed by DeviceID: arrDevice (identity, scene, levels and status),
    /// DeviceAr (answers and lag), arrDetail (names, presets, dynamics, ports) and arrFIRdata.
    /// </summary>
    public static class DSPdata
    {
        #region Records

        public class tag_DeviceDetail
        {
            public byte SubModel;
        }

        public class tag_Parameter
        {
            public byte GroupID;
        }

        /// <summary>
        /// Live status: mutes as kMUTE values, protection flags per output, mains and battery
        /// voltages.
        /// </summary>
        public class tag_status
        {
            public kMUTE sys_mute;
            public byte[] inMute = new byte[0];
            public byte[] outMute = new byte[0];
            public byte[] clip = new byte[0];
            public byte[] protec = new byte[0];
            public byte[] temp = new byte[0];
            public double vac;
            public double vdc;
        }

        /// <summary>
        /// Meter levels, 0..96 (dB above -96).
        /// </summary>
        public class tag_level
        {
            public sbyte[] HAlevel = new sbyte[0];
            public sbyte[] INPUT_AFLlevel = new sbyte[0];
            public sbyte[] OUTPUT_AFLlevel = new sbyte[0];
            public sbyte[] OUTPUT_PFLlevel = new sbyte[0];
            public sbyte[] OutputLimit = new sbyte[0];
            public sbyte[] INPUT_ANALOG_PORT_level = new sbyte[0];
            public sbyte[] INPUT_DIGITAL_PORT_level = new sbyte[0];
            public sbyte[] OUTPUT_ANALOG_PORT_level = new sbyte[0];
            public sbyte[] OUTPUT_DIGITAL_PORT_level = new sbyte[0];
        }

        public class tag_DSPdevice
        {
            public string devName = "";
            public string devIPstring = "";
            public string devMACstring = "";
            public string devGroupName = "";
            public int devPort;
            public DEV_MODE dev_Mode = DEV_MODE.OFFLINE;
            /// <summary>
            /// Library entry 0 is the model until SetModel assigns the real one.
            /// </summary>
            public Device_Model ModelData = DeviceModelLIB[0];
            public tag_DeviceDetail DeviceDetail = new tag_DeviceDetail();
            public EXTmodel EXTmodule = new EXTmodel();
            public byte[] GPI = new byte[0];
            public byte[] GPO = new byte[0];
            public tag_status DSPstatus = new tag_status();
            public tag_level DSPlevel = new tag_level();
            public tag_InputData[] InputData = new tag_InputData[0];
            public tag_OutputData[] OutputData = new tag_OutputData[0];
            public tag_afs[] AFS = new tag_afs[0];
            public tag_Parameter Parameter = new tag_Parameter();
            public byte SceneLoaded;
        }

        /// <summary>
        /// Counters the windows poll: each device answer raises one of them.
        /// </summary>
        public class tag_Response
        {
            public int RESupdate;
            public int RESch;
            public int[] RESchl = new int[0];
            public int RESdetail;
            public int DevResInputGain;
            public int DevResNameCount;
        }

        public class tag_DeviceRes
        {
            public string strFirmwareVersion = "";
            public int GroupCheck;
            public kSTATE PanelEQenable;
            public int DevLag;
            public int DevLagAVG;
            public int HandShakeLag;
            public tag_Device_RES REScmd;
            public tag_Response Response = new tag_Response();
            public DateTime LastAnswer;
        }

        public class tag_name
        {
            public string Name_String = "";
        }

        public class tag_Detail
        {
            public kSTATE Detail_State;
            public tag_name[] Input_name = new tag_name[0];
            public tag_name[] Output_name = new tag_name[0];
            public tag_name[] Preset_name = new tag_name[0];
            public tag_dynamic[] Output_Dynamic_RMS = new tag_dynamic[0];
            public tag_dynamic[] Output_Dynamic_Peak = new tag_dynamic[0];
            public tag_port[] PortInputAnalog = new tag_port[0];
            public tag_port[] PortInputDigital = new tag_port[0];
            public tag_port[] PortOutputAnalog = new tag_port[0];
            public tag_port[] PortOutputDigital = new tag_port[0];
        }

        public class tag_FIRdata
        {
            public tag_fir[] OutputFIRdata = new tag_fir[0];
        }

        #endregion

        #region Tables

        /// <summary>
        /// Length of each of the four tables, so every DeviceID must be below 64.
        /// </summary>
        public const int MaxDevice = 64;

        /// <summary>
        /// Devices found so far; entries 0..DeviceCount-1 are in use.
        /// </summary>
        public static int DeviceCount;

        public static tag_DSPdevice[] arrDevice = NewTable<tag_DSPdevice>();
        public static tag_DeviceRes[] DeviceAr = NewTable<tag_DeviceRes>();
        public static tag_Detail[] arrDetail = NewTable<tag_Detail>();
        public static tag_FIRdata[] arrFIRdata = NewTable<tag_FIRdata>();

        /// <summary>
        /// Every slot gets a new default object, so code can write into arrDevice[i] and the other
        /// tables without checking for null.
        /// </summary>
        private static T[] NewTable<T>() where T : new()
        {
            T[] table = new T[MaxDevice];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = new T();
            }
            return table;
        }

        /// <summary>
        /// Empties every table.
        /// </summary>
        public static void Clear()
        {
            DeviceCount = 0;
            // New arrays replace the old ones. Any reference taken earlier to an old table or
            // record still points at the old data.
            arrDevice = NewTable<tag_DSPdevice>();
            DeviceAr = NewTable<tag_DeviceRes>();
            arrDetail = NewTable<tag_Detail>();
            arrFIRdata = NewTable<tag_FIRdata>();
        }

        /// <summary>
        /// Sizes a device's channel arrays to its model and fills them with defaults.
        /// </summary>
        public static void SetModel(int id, Device_Model model, byte subModel)
        {
            // id indexes the tables directly, so it must be within 0..MaxDevice-1.
            tag_DSPdevice dev = arrDevice[id];
            dev.ModelData = model;
            // Model and submodel are stored before the port counts are read, because GetInputPort
            // and GetOutputPort look them up through the device table.
            dev.DeviceDetail.SubModel = subModel;
            int inNum = GetInputPort(new tag_module_header(id));
            int outNum = GetOutputPort(new tag_module_header(id));
            // InputRecords keeps at least one input record, even for a model with no inputs.
            dev.InputData = NewArray<tag_InputData>(InputRecords(inNum));
            dev.OutputData = NewArray<tag_OutputData>(outNum);
            // AFS is sized to the larger side. Example: 2 inputs and 4 outputs give 4 entries.
            dev.AFS = NewArray<tag_afs>(Math.Max(inNum, outNum));
            dev.GPI = new byte[model.GPI];
            dev.GPO = new byte[model.GPO];
            dev.DSPstatus.inMute = new byte[inNum];
            dev.DSPstatus.outMute = new byte[outNum];
            dev.DSPstatus.clip = new byte[outNum];
            dev.DSPstatus.protec = new byte[outNum];
            dev.DSPstatus.temp = new byte[outNum];
            dev.EXTmodule.protecModule = model.protecModule;
            // One protection channel per output, matching the protec array sized just above.
            dev.EXTmodule.protecChannel = outNum;
            dev.DSPlevel = NewLevel(model, inNum, outNum);
            tag_Detail det = arrDetail[id];
            det.Input_name = NewArray<tag_name>(inNum);
            det.Output_name = NewArray<tag_name>(outNum);
            det.Output_Dynamic_RMS = NewArray<tag_dynamic>(outNum);
            det.Output_Dynamic_Peak = NewArray<tag_dynamic>(outNum);
            det.PortInputAnalog = NewArray<tag_port>(model.input_port_analog);
            det.PortInputDigital = NewArray<tag_port>(model.input_port_digital);
            det.PortOutputAnalog = NewArray<tag_port>(model.output_port_analog);
            det.PortOutputDigital = NewArray<tag_port>(model.output_port_digital);
            // One FIR record per output, kept in the separate arrFIRdata table under the same id.
            arrFIRdata[id].OutputFIRdata = NewArray<tag_fir>(outNum);
        }

        /// <summary>
        /// Input records a device or group keeps: one per input strip, and input 0 always, whose
        /// input_select holds an amplifier's mode (1 normal, 2 parallel, 3 bridge) also on models
        /// without input strips.
        /// </summary>
        public static int InputRecords(int inNum)
        {
            // Example: 0 inputs give 1 record, and 4 inputs give 4.
            return Math.Max(inNum, 1);
        }

        public static tag_level NewLevel(Device_Model model, int inNum, int outNum)
        {
            tag_level lv = new tag_level();
            lv.HAlevel = new sbyte[inNum];
            lv.INPUT_AFLlevel = new sbyte[inNum];
            lv.OUTPUT_AFLlevel = new sbyte[outNum];
            lv.OUTPUT_PFLlevel = new sbyte[outNum];
            lv.OutputLimit = new sbyte[outNum];
            lv.INPUT_ANALOG_PORT_level = new sbyte[model.input_port_analog];
            lv.INPUT_DIGITAL_PORT_level = new sbyte[model.input_port_digital];
            lv.OUTPUT_ANALOG_PORT_level = new sbyte[model.output_port_analog];
            lv.OUTPUT_DIGITAL_PORT_level = new sbyte[model.output_port_digital];
            return lv;
        }

        /// <summary>
        /// Length 0 gives an empty array, and a negative length throws before any element is made.
        /// </summary>
        public static T[] NewArray<T>(int len) where T : new()
        {
            T[] arr = new T[len];
            for (int i = 0; i < len; i++)
            {
                arr[i] = new T();
            }
            return arr;
        }

        #endregion

        #region Lookups

        /// <summary>
        /// Model of the header's group (GroupID above 0) or device.
        /// </summary>
        public static Device_Model GETmodelData(tag_module_header hdr)
        {
            // GroupID 0 means the header addresses a single device.
            if (hdr.GroupID > 0)
            {
                return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData;
            }
            return arrDevice[hdr.DeviceID].ModelData;
        }

        /// <summary>
        /// Model at a library index.
        /// </summary>
        public static Device_Model GETmodelData(int libIndex)
        {
            return DeviceModelLIB[libIndex];
        }

        public static Device_SubModel GETsubModelData(tag_module_header hdr)
        {
            byte sub = hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].SubModel : arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
            // A submodel outside the library falls back to entry 0. Example: submodel 7 with a
            // 5-entry SubModelLIB returns SubModelLIB[0].
            return sub < SubModelLIB.Length ? SubModelLIB[sub] : SubModelLIB[0];
        }

        /// <summary>
        /// Number of input channels: a DSTACK's come from its submodel.
        /// </summary>
        public static int GetInputPort(tag_module_header hdr)
        {
            Device_Model model = GETmodelData(hdr);
            // For a DSTACK the model's own port count is not used; the submodel decides it.
            if (model.DeviceTYPE == Device_TYPE.DSTACK)
            {
                return new DstackModel(SubModelOf(hdr)).InputPort;
            }
            return model.Input_port;
        }

        public static int GetOutputPort(tag_module_header hdr)
        {
            Device_Model model = GETmodelData(hdr);
            if (model.DeviceTYPE == Device_TYPE.DSTACK)
            {
                return new DstackModel(SubModelOf(hdr)).OutputPort;
            }
            return model.Output_port;
        }

        private static byte SubModelOf(tag_module_header hdr)
        {
            return hdr.GroupID > 0 ? ManageGroup.arrGroupDevice[hdr.GroupID].SubModel : arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
        }

        public static string GetCHName(int dev, int ch, IOside side)
        {
            tag_name[] names = side == IOside.Input ? arrDetail[dev].Input_name : arrDetail[dev].Output_name;
            // A channel beyond the name array, or one with an empty name, gets a default name.
            // Example: input channel 2 with no name returns "IN 3".
            if (ch < names.Length && names[ch].Name_String != "")
            {
                return names[ch].Name_String;
            }
            return (side == IOside.Input ? "IN " : "OUT ") + (ch + 1).ToString();
        }

        public static string GetDeviceName(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                return ManageGroup.arrGroupDevice[hdr.GroupID].Name;
            }
            return arrDevice[hdr.DeviceID].devName;
        }

        /// <summary>
        /// Device index of a MAC, -1 when no device has it.
        /// </summary>
        public static int SearchIDFromMAC(string mac)
        {
            for (int i = 0; i < DeviceCount; i++)
            {
                // Only the devices in use are scanned, the comparison ignores case, and the first
                // match wins if a MAC appears twice.
                if (string.Equals(arrDevice[i].devMACstring, mac, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Battery voltages of a DSTACK: full, empty and now.
        /// </summary>
        public static double GetDstackHighVoltage(tag_module_header hdr)
        {
            return 12.6;
        }

        public static double GetDstackLowVoltage(tag_module_header hdr)
        {
            return 10.5;
        }

        public static double GetDstackVoltate(tag_module_header hdr)
        {
            // Reads the device table by DeviceID even when the header names a group.
            return arrDevice[hdr.DeviceID].DSPstatus.vdc;
        }

        #endregion

        /// <summary>
        /// Requests that fill the detail table.
        /// </summary>
        public static class DSPtask
        {
            public static void GetDeviceDetail(int DeviceID, bool wait)
            {
                // Passes the request and its wait flag straight to ConnDSP.GetDetail, which fills
                // arrDetail for the device.
                ConnDSP.GetDetail(DeviceID, wait);
            }
        }
    }
}
