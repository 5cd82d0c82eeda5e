using System;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    /// <summary>
    /// The device link's packets. A packet is a UTF-8 JSON object: a command code, the MAC of
    /// the device it is for or from, a channel, the name of the scene record it addresses and a
    /// JSON payload. A parameter command carries only the fields it changes, so the device
    /// applies it field by field to the same record of its own scene.
    /// </summary>
    public static class BaseRawLib
    {
        #region Commands

        public enum RAW_CMD : byte
        {
            NONE = 0,
            SEARCH = 1, SEARCH_ACK, SCENE_GET, DETAIL_GET, SCENE, STATUS_GET, STATUS, FIR_GET, FIR,
            IDENTIFY, PRESET_RECALL, PRESET_SAVE, FIRMWARE, FIRMWARE_STATE, ACK, GROUP_SET,
            INPUT_GAIN = 0x20, INPUT_MUTE, INPUT_PHASE, INPUT_NAME, INPUT_LINK, INPUT_SOURCE, INPUT_EQ, INPUT_GEQ, INPUT_DELAY, INPUT_CHANNEL,
            OUTPUT_GAIN = 0x40, OUTPUT_MUTE, OUTPUT_PHASE, OUTPUT_NAME, OUTPUT_LINK, OUTPUT_SOURCE, OUTPUT_EQ, OUTPUT_GEQ, OUTPUT_DELAY,
            OUTPUT_XOVER, OUTPUT_LIMIT, OUTPUT_DYNAMIC, OUTPUT_MATRIX, OUTPUT_PORT, OUTPUT_FIR, OUTPUT_FIR_BYPASS, PITCH_SHIFT, OUTPUT_CHANNEL,
            PORT_INPUT_ANALOG = 0x60, PORT_INPUT_DIGITAL, PORT_OUTPUT_ANALOG, PORT_OUTPUT_DIGITAL,
            SYS_MUTE = 0x70, GPO, AMP_MODE, DEVICE_NAME, SCENE_ALL,
            PC_HELLO = 0x80,
            DNET_SEARCH = 0x90, DNET_INFO, DNET_LEVEL, DNET_SUBSCRIBE, DNET_UNSUBSCRIBE, DNET_QUERY, DNET_SUBSCRIPTION,
            DNET_DEVICE_NAME, DNET_TX_NAME, DNET_RX_NAME
        }

        /// <summary>
        /// Module an acknowledged command refreshes in the editors.
        /// </summary>
        public static MODULE_TYPE CommandModule(RAW_CMD cmd)
        {
            switch (cmd)
            {
                case RAW_CMD.INPUT_GAIN: return MODULE_TYPE.INPUT_GAIN;
                case RAW_CMD.INPUT_MUTE: return MODULE_TYPE.INPUT_MUTE;
                case RAW_CMD.INPUT_PHASE: return MODULE_TYPE.INPUT_PHASE;
                case RAW_CMD.INPUT_NAME: return MODULE_TYPE.INPUT_NAME;
                case RAW_CMD.INPUT_LINK: return MODULE_TYPE.INPUT_STRIP;
                case RAW_CMD.INPUT_SOURCE: return MODULE_TYPE.INPUT_SELECTOR;
                case RAW_CMD.INPUT_EQ: return MODULE_TYPE.INPUT_EQ;
                case RAW_CMD.INPUT_GEQ: return MODULE_TYPE.INPUT_GEQ;
                case RAW_CMD.INPUT_DELAY: return MODULE_TYPE.INPUT_DELAY;
                case RAW_CMD.OUTPUT_GAIN: return MODULE_TYPE.GAIN;
                case RAW_CMD.OUTPUT_MUTE: return MODULE_TYPE.MUTE;
                case RAW_CMD.OUTPUT_PHASE: return MODULE_TYPE.PHASE;
                case RAW_CMD.OUTPUT_NAME: return MODULE_TYPE.CHANNEL_NAME;
                case RAW_CMD.OUTPUT_LINK: return MODULE_TYPE.CHANNEL_LINK;
                case RAW_CMD.OUTPUT_SOURCE: return MODULE_TYPE.MATRIX_GAIN;
                case RAW_CMD.OUTPUT_EQ: return MODULE_TYPE.HPF_SEND;
                case RAW_CMD.OUTPUT_GEQ: return MODULE_TYPE.HPF_SEND;
                case RAW_CMD.OUTPUT_DELAY: return MODULE_TYPE.DELAY;
                case RAW_CMD.OUTPUT_XOVER: return MODULE_TYPE.CHANNEL_MODE;
                case RAW_CMD.OUTPUT_LIMIT: return MODULE_TYPE.LIMITER_PEAK;
                case RAW_CMD.OUTPUT_DYNAMIC: return MODULE_TYPE.LIMITER_PEAK;
                case RAW_CMD.OUTPUT_MATRIX: return MODULE_TYPE.MATRIX_GAIN;
                case RAW_CMD.OUTPUT_PORT: return MODULE_TYPE.SIGNAL_ROUTER;
                case RAW_CMD.OUTPUT_FIR: return MODULE_TYPE.FIR_LOAD;
                case RAW_CMD.OUTPUT_FIR_BYPASS: return MODULE_TYPE.FIR_BYPASS;
                case RAW_CMD.DEVICE_NAME: return MODULE_TYPE.DEVICE_NAME;
                case RAW_CMD.GROUP_SET: return MODULE_TYPE.GROUPMODE;
                case RAW_CMD.PORT_INPUT_ANALOG:
                case RAW_CMD.PORT_INPUT_DIGITAL:
                case RAW_CMD.PORT_OUTPUT_ANALOG:
                case RAW_CMD.PORT_OUTPUT_DIGITAL:
                case RAW_CMD.INPUT_CHANNEL:
                case RAW_CMD.OUTPUT_CHANNEL:
                case RAW_CMD.SCENE_ALL:
                case RAW_CMD.AMP_MODE:
                    return MODULE_TYPE.ALL;
                default:
                    return MODULE_TYPE.NONE;
            }
        }

        /// <summary>
        /// Side an acknowledged command refreshes: a channel side, a port side, or DSP for the
        /// whole device.
        /// </summary>
        public static IOside CommandSide(RAW_CMD cmd)
        {
            switch (cmd)
            {
                case RAW_CMD.PORT_INPUT_ANALOG: return IOside.INPUT_ANALOG;
                case RAW_CMD.PORT_INPUT_DIGITAL: return IOside.INPUT_DIGITAL;
                case RAW_CMD.PORT_OUTPUT_ANALOG: return IOside.OUTPUT_ANALOG;
                case RAW_CMD.PORT_OUTPUT_DIGITAL: return IOside.OUTPUT_DIGITAL;
                case RAW_CMD.OUTPUT_LINK:
                case RAW_CMD.OUTPUT_MATRIX:
                case RAW_CMD.OUTPUT_PORT:
                    return IOside.DSP;
            }
            if (cmd >= RAW_CMD.INPUT_GAIN && cmd < RAW_CMD.OUTPUT_GAIN)
            {
                return IOside.Input;
            }
            if (cmd >= RAW_CMD.OUTPUT_GAIN && cmd < RAW_CMD.PORT_INPUT_ANALOG)
            {
                return IOside.Output;
            }
            return IOside.DSP;
        }

        #endregion

        #region Packets

        public class tag_Packet
        {
            public RAW_CMD Cmd;
            public string MAC = "";
            public int Ch;
            public string Target = "";
            public string Data = "";
            public byte Code;
            public long Time;
        }

        public static byte[] Encode(tag_Packet p)
        {
            return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(p, TConvert.JsonOption));
        }

        /// <summary>
        /// The packet in data, null when data is not one.
        /// </summary>
        public static tag_Packet Decode(byte[] data)
        {
            try
            {
                return JsonSerializer.Deserialize<tag_Packet>(Encoding.UTF8.GetString(data), TConvert.JsonOption);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType(), TConvert.JsonOption);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, TConvert.JsonOption);
        }

        /// <summary>
        /// The named fields of a record as a JSON object.
        /// </summary>
        public static string MakePatch(object record, string[] fields)
        {
            JsonObject all = JsonSerializer.SerializeToNode(record, record.GetType(), TConvert.JsonOption).AsObject();
            JsonObject patch = new JsonObject();
            foreach (string f in fields)
            {
                patch[f] = all[f]?.DeepClone();
            }
            return patch.ToJsonString();
        }

        /// <summary>
        /// Writes each field of a patch into the record's field of the same name.
        /// </summary>
        public static void ApplyPatch(object record, string json)
        {
            JsonObject patch = JsonNode.Parse(json).AsObject();
            foreach (var item in patch)
            {
                FieldInfo field = record.GetType().GetField(item.Key);
                if (field != null)
                {
                    field.SetValue(record, item.Value == null ? null : item.Value.Deserialize(field.FieldType, TConvert.JsonOption));
                }
            }
        }

        /// <summary>
        /// The record a packet addresses: the field Target of the scene, the element Ch when it is
        /// an array.
        /// </summary>
        public static object SceneRecord(object scene, string target, int ch)
        {
            FieldInfo field = scene.GetType().GetField(target);
            if (field == null)
            {
                return null;
            }
            object value = field.GetValue(scene);
            if (value is Array arr)
            {
                return ch >= 0 && ch < arr.Length ? arr.GetValue(ch) : null;
            }
            return value;
        }

        #endregion

        #region Scene

        public class tag_Identity
        {
            public string Name = "";
            public string MAC = "";
            public ushort ModelID;
            public byte SubModel;
            public string Firmware = "";
            public int GroupID;
            public DEV_MODE Mode;
        }

        /// <summary>
        /// Device-wide settings that are not per channel.
        /// </summary>
        public class tag_System
        {
            public kMUTE sys_mute;
            public byte Identify;
            public kSTATE PanelEQenable;
        }

        /// <summary>
        /// Everything a device keeps; sent whole in answer to a scene or detail request.
        /// </summary>
        public class tag_Scene
        {
            public tag_Identity Identity = new tag_Identity();
            public tag_System System = new tag_System();
            public tag_InputData[] InputData = new tag_InputData[0];
            public tag_OutputData[] OutputData = new tag_OutputData[0];
            public tag_afs[] AFS = new tag_afs[0];
            public tag_dynamic[] Output_Dynamic_RMS = new tag_dynamic[0];
            public tag_dynamic[] Output_Dynamic_Peak = new tag_dynamic[0];
            public tag_port[] PortInputAnalog = new tag_port[0];
            public tag_port[] PortInputDigital = new tag_port[0];
            public tag_port[] PortOutputAnalog = new tag_port[0];
            public tag_port[] PortOutputDigital = new tag_port[0];
            public byte[] GPO = new byte[0];
            public byte Preset;
            public string[] PresetNames = new string[0];
        }

        /// <summary>
        /// Levels and status, answered to a status poll.
        /// </summary>
        public class tag_Status
        {
            public DSPdata.tag_level Level = new DSPdata.tag_level();
            public DSPdata.tag_status Status = new DSPdata.tag_status();
            public byte[] GPI = new byte[0];
        }

        #endregion
    }
}
