/*
 * Describes what each supported device model has and turns a device's model and submodel into port
 * counts for the views. DeviceModelLIB is a fixed table that ModelByID searches by ID, and its
 * entry 0 is the empty fallback. SubModelLIB holds the digital port types of each submodel.
 * tag_Device_Port reads a device's model and submodel entries through DSPdata and derives its
 * analog, digital and total port counts. DstackModel picks a DSTACK build from a submodel byte on
 * its own, without either table.
 */
using System;

namespace DSPcore.lib
{
    public static partial class kStruct
    {
        #region Model library

        /// <summary>
        /// What a model has: channel and port counts, EQ bands, FIR taps, limiter formats, link
        /// and matrix. A count of 0 means the model lacks the part.
        /// </summary>
        public class Device_Model
        {
            public ushort ID;
            /// <summary>
            /// Every listed model keeps the default of 1; only the NO DATA entry sets 0, so a 0
            /// marks the fallback that ModelByID returns for an unknown ID.
            /// </summary>
            public byte ModelStatus = 1;
            public string ModelName = "";
            public string ProductName = "";
            public Device_TYPE DeviceTYPE;
            /// <summary>
            /// Input_port and Output_port are DSP channel counts, which tag_Device_Port copies to
            /// DSPinputNum and DSPoutputNum. The physical jacks are counted apart, in
            /// input_port_analog and its siblings: DSP48 has 4 DSP inputs on 4 analog plus 2
            /// digital ports.
            /// </summary>
            public int Input_port;
            public int Output_port;
            public int Input_EQ;
            public int Output_EQ;
            public int Input_GEQ;
            public int Output_GEQ;
            public int Input_Delay;
            public int Output_Delay;
            /// <summary>
            /// DSP24D is the only entry with taps here (512). The FIR panel cuts or zero-pads
            /// generated coefficient sets to this length.
            /// </summary>
            public int Output_FIR;
            public int Input_VU;
            public int Input_VU_afl;
            public int Output_VU;
            public int Output_VU_afl;
            public int GPI;
            public int GPO;
            public int group_device;
            public byte SubModelEnable;
            public int Panel_EQ;
            public int StereoLinkInput;
            public int StereoLinkOutput;
            public int Matrix;
            public int SelInputSource;
            public int protecModule;
            /// <summary>
            /// DSP24D is the only entry with PEAK_RMS in both limiter fields; every other entry
            /// sets NO_LIM in Output_limit_rms.
            /// </summary>
            public LimiterFormat Output_limit_peak;
            public LimiterFormat Output_limit_rms;
            /// <summary>
            /// Entries that leave these four unset (AMP2, AMP2G, DSTACK, MIXER) give
            /// tag_Device_Port zero physical ports even when Input_port or Output_port is nonzero.
            /// MIXER, for example, has 4 DSP inputs but a TotalInputPort of 0.
            /// </summary>
            public int input_port_analog;
            public int input_port_digital;
            public int output_port_analog;
            public int output_port_digital;
        }

        /// <summary>
        /// Digital port options of a submodel: 1 AES67, 2 Dante.
        /// </summary>
        public class Device_SubModel
        {
            /// <summary>
            /// tag_Device_Port only tests these for 1 (AES67). Any other value, 0 and 2 alike,
            /// becomes Dante there.
            /// </summary>
            public byte Port_Input_Digital_Type;
            public byte Port_Output_Digital_Type;
        }

        /// <summary>
        /// Entry 0 must stay the empty model, because ModelByID returns DeviceModelLIB[0] for any
        /// ID it does not find. The IDs in the table are unique.
        /// </summary>
        public static Device_Model[] DeviceModelLIB = new Device_Model[]
        {
            new Device_Model() { ID = 0, ModelStatus = 0, ModelName = "NO DATA", ProductName = "NO DATA", DeviceTYPE = Device_TYPE.NO_DATA },
            new Device_Model() { ID = 101, ModelName = "DSP48", ProductName = "DSP 4x8", DeviceTYPE = Device_TYPE.PicoRACK,
                Input_port = 4, Output_port = 8, Input_GEQ = 31, Output_EQ = 8, Input_Delay = 1, Output_Delay = 1,
                Input_VU = 4, Output_VU = 8, Output_VU_afl = 8, GPI = 2, GPO = 2, group_device = 1, SubModelEnable = 1,
                StereoLinkInput = 1, StereoLinkOutput = 1, Matrix = 1, SelInputSource = 1, Output_limit_peak = LimiterFormat.PeakLimit,
                Output_limit_rms = LimiterFormat.NO_LIM, input_port_analog = 4, input_port_digital = 2, output_port_analog = 8, output_port_digital = 2 },
            new Device_Model() { ID = 102, ModelName = "DSP24D", ProductName = "DSP-D 2x4 FIR", DeviceTYPE = Device_TYPE.PICO_RACK_D,
                Input_port = 2, Output_port = 4, Input_EQ = 8, Output_EQ = 8, Output_GEQ = 0, Input_Delay = 1, Output_Delay = 1, Output_FIR = 512,
                Input_VU = 2, Output_VU = 4, Output_VU_afl = 4, group_device = 1, StereoLinkInput = 1, StereoLinkOutput = 1,
                Output_limit_peak = LimiterFormat.PEAK_RMS, Output_limit_rms = LimiterFormat.PEAK_RMS, input_port_analog = 2, output_port_analog = 4 },
            new Device_Model() { ID = 112, ModelName = "AMP2", ProductName = "AMP 2", DeviceTYPE = Device_TYPE.SIGNAL_CONDITIONER,
                Input_port = 0, Output_port = 2, Output_EQ = 8, Output_Delay = 1, Output_VU = 2, Output_VU_afl = 2, group_device = 1,
                SelInputSource = 1, protecModule = 1, Output_limit_peak = LimiterFormat.DynamicLimit, Output_limit_rms = LimiterFormat.NO_LIM },
            new Device_Model() { ID = 113, ModelName = "AMP2G", ProductName = "AMP 2 GEQ", DeviceTYPE = Device_TYPE.SIGNAL_CONDITIONER,
                Input_port = 0, Output_port = 2, Output_GEQ = 31, Output_Delay = 1, Output_VU = 2, Output_VU_afl = 2, group_device = 1,
                protecModule = 1, Output_limit_peak = LimiterFormat.PeakLimit, Output_limit_rms = LimiterFormat.NO_LIM },
            new Device_Model() { ID = 120, ModelName = "DSTACK", ProductName = "DSTACK", DeviceTYPE = Device_TYPE.DSTACK,
                Input_port = 2, Output_port = 4, Output_EQ = 2, Input_VU_afl = 2, Output_VU = 4, Output_VU_afl = 4, group_device = 0,
                Panel_EQ = 1, StereoLinkOutput = 1, protecModule = 1, Output_limit_peak = LimiterFormat.PeakLimit, Output_limit_rms = LimiterFormat.NO_LIM },
            new Device_Model() { ID = 130, ModelName = "MIXER", ProductName = "Interface 4x4", DeviceTYPE = Device_TYPE.MIXER,
                Input_port = 4, Output_port = 4, Input_VU = 4, Output_VU = 4, Output_VU_afl = 4, Output_limit_peak = LimiterFormat.NO_LIM,
                Output_limit_rms = LimiterFormat.NO_LIM }
        };

        /// <summary>
        /// Entry 0 leaves both types at 0, entry 1 sets AES67 on both sides, and entry 2 sets Dante
        /// on both sides.
        /// </summary>
        public static Device_SubModel[] SubModelLIB = new Device_SubModel[]
        {
            new Device_SubModel(),
            new Device_SubModel() { Port_Input_Digital_Type = 1, Port_Output_Digital_Type = 1 },
            new Device_SubModel() { Port_Input_Digital_Type = 2, Port_Output_Digital_Type = 2 }
        };

        /// <summary>
        /// Library entry of a model ID, the empty model when the ID is unknown.
        /// </summary>
        public static Device_Model ModelByID(int id)
        {
            // A linear scan in table order; if two entries ever shared an ID, the first would win.
            for (int i = 0; i < DeviceModelLIB.Length; i++)
            {
                if (DeviceModelLIB[i].ID == id)
                {
                    // Returns the shared table instance, not a copy, so writing to its fields
                    // changes the model for every later lookup.
                    return DeviceModelLIB[i];
                }
            }
            // An unknown ID such as 999 gets the NO DATA entry, whose counts are all 0, so callers
            // receive zero ports instead of null. An ID of 0 matches that same entry directly.
            return DeviceModelLIB[0];
        }

        /// <summary>
        /// A DSTACK amplifier build: its ports, how many run as stereo pairs and how many are
        /// amplified.
        /// </summary>
        public class DstackModel
        {
            public string ModelName;
            public string ModelNameTH;
            public int InputPort;
            public int OutputPort;
            public int StereoPort;
            public int OutputAMP;

            public DstackModel(byte subModel)
            {
                // Submodel 1 gives 2 outputs as one stereo pair, both amplified. Submodel 2 gives
                // 4 outputs with only 2 amplified. Any other byte, 0 included, gives 4 outputs
                // with all 4 amplified.
                switch (subModel)
                {
                    case 1:
                        ModelName = "DSTACK 2 CH STEREO"; ModelNameTH = "DSTACK 2 ช่อง สเตอริโอ";
                        InputPort = 2; OutputPort = 2; StereoPort = 1; OutputAMP = 2;
                        break;
                    case 2:
                        ModelName = "DSTACK 4 CH + AUX"; ModelNameTH = "DSTACK 4 ช่อง + AUX";
                        InputPort = 2; OutputPort = 4; StereoPort = 2; OutputAMP = 2;
                        break;
                    default:
                        ModelName = "DSTACK 4 CH"; ModelNameTH = "DSTACK 4 ช่อง";
                        InputPort = 2; OutputPort = 4; StereoPort = 2; OutputAMP = 4;
                        break;
                }
            }
        }

        /// <summary>
        /// Power button per protection module: 1 has one.
        /// </summary>
        public static byte[] ProtecModelPower = new byte[] { 0, 1 };

        public class EXTmodel
        {
            public int protecModule;
            public int protecChannel;
        }

        /// <summary>
        /// Port counts of a device as the port and routing views draw them.
        /// </summary>
        public class tag_Device_Port
        {
            public int PortInputAnalogNum;
            public int PortInputDigitalNum;
            public int PortOutputAnalogNum;
            public int PortOutputDigitalNum;
            /// <summary>
            /// The constructor never sets the two Ext types, so they stay at DigitalPortType.NONE.
            /// </summary>
            public DigitalPortType PortInputDigitalType;
            public DigitalPortType PortOutputDigitalType;
            public DigitalPortType PortInputDigitalExtType;
            public DigitalPortType PortOutputDigitalExtType;
            public int TotalInputPort;
            public int TotalOutputPort;
            public int DSPinputNum;
            public int DSPoutputNum;

            public tag_Device_Port(tag_module_header hdr)
            {
                // For DSP48 this gives 4 + 2 = 6 total inputs and 8 + 2 = 10 total outputs,
                // against 4 DSP inputs and 8 DSP outputs.
                Device_Model model = DSPdata.GETmodelData(hdr);
                Device_SubModel sub = DSPdata.GETsubModelData(hdr);
                PortInputAnalogNum = model.input_port_analog;
                PortInputDigitalNum = model.input_port_digital;
                PortOutputAnalogNum = model.output_port_analog;
                PortOutputDigitalNum = model.output_port_digital;
                // Only a type of 1 maps to AES67. Submodel entry 0, whose types are 0, therefore
                // still reports Dante ports.
                PortInputDigitalType = sub.Port_Input_Digital_Type == 1 ? DigitalPortType.AES67 : DigitalPortType.Dante;
                PortOutputDigitalType = sub.Port_Output_Digital_Type == 1 ? DigitalPortType.AES67 : DigitalPortType.Dante;
                TotalInputPort = PortInputAnalogNum + PortInputDigitalNum;
                TotalOutputPort = PortOutputAnalogNum + PortOutputDigitalNum;
                DSPinputNum = model.Input_port;
                DSPoutputNum = model.Output_port;
            }
        }

        #endregion
    }
}
