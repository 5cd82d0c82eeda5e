/*
 * Declares the addressing struct, the point type and the enums shared by the core, the device link
 * and the UI. tag_module_header names a device or group channel and its side, and each of its
 * constructors fills the fields it is not given with 0 and IOside.none. Enum members without an
 * explicit value are numbered from 0 in order, so inserting a member shifts the number of every
 * later one.
 */
using System;
using System.Text;

namespace DSPcore.lib
{
    /// <summary>
    /// Program-wide types and settings shared by the core and the UI.
    /// </summary>
    public static partial class kStruct
    {
        #region Header

        /// <summary>
        /// Addresses one channel of one device or group. GroupID above 0 selects the group table,
        /// otherwise DeviceID selects the device table.
        /// </summary>
        public struct tag_module_header
        {
            /// <summary>
            /// Index into the per-device tables, as in DSPdata.arrFIRdata[DeviceID], whenever
            /// GroupID is 0.
            /// </summary>
            public int DeviceID;
            /// <summary>
            /// Channel index within the side, used to index per-channel arrays such as
            /// OutputFIRdata.
            /// </summary>
            public int chindex;
            public int GroupID;
            public IOside IOside;

            /// <summary>
            /// Addresses channel 0 of the device, with no group and no side.
            /// </summary>
            public tag_module_header(int dev)
            {
                DeviceID = dev;
                chindex = 0;
                GroupID = 0;
                IOside = IOside.none;
            }

            public tag_module_header(int dev, int ch)
            {
                DeviceID = dev;
                chindex = ch;
                GroupID = 0;
                IOside = IOside.none;
            }

            public tag_module_header(int dev, int ch, int group)
            {
                DeviceID = dev;
                chindex = ch;
                GroupID = group;
                IOside = IOside.none;
            }

            public tag_module_header(int dev, int ch, int group, IOside side)
            {
                DeviceID = dev;
                chindex = ch;
                GroupID = group;
                IOside = side;
            }

            /// <summary>
            /// Keeps the device and group of hdr but takes a new channel and side. Given hdr
            /// (device 3, channel 1, group 0, Input), channel 2 and Output, it gives (3, 2, 0,
            /// Output). Being a struct, hdr itself is not changed.
            /// </summary>
            public tag_module_header(tag_module_header hdr, int ch, IOside side)
            {
                DeviceID = hdr.DeviceID;
                chindex = ch;
                GroupID = hdr.GroupID;
                IOside = side;
            }
        }

        public struct tag_Point
        {
            public double X;
            public double Y;

            public tag_Point(double x, double y)
            {
                X = x;
                Y = y;
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Numbered implicitly from NONE = 0. kStruct's ModuleTypeConverter gets these values from
        /// BaseRawLib.CommandModule.
        /// </summary>
        public enum MODULE_TYPE
        {
            NONE, ALL, DEVICE, DEVICE_NAME, HEADER_NAME, HEADER_CHANNEL,
            INPUT_GAIN, INPUT_MUTE, INPUT_PHASE, INPUT_NAME, INPUT_STRIP, INPUT_SELECTOR,
            INPUT_DELAY, INPUT_DELAY_BYP, INPUT_EQ, INPUT_EQ_BYP, INPUT_GEQ, INPUT_GEQ_BYP,
            OUTPUT, OP, GAIN, GRAPHIC_GAIN, MUTE, MUTE_SW, PHASE, CHANNEL_NAME, CHANNEL_LINK, CHANNEL_MODE,
            CH_LEVEL_LOAD_SAVE, DELAY, DELAY_SW, HPF, LPF, HPF_ENA, HPF_SEND, XOVER_2_2_SEND, XOVER_2_4_SEND,
            LIMITER_PEAK, LIMIT, MATRIX_GAIN, FIR_BYPASS, FIR_LOAD, PEAK, REW, LINK,
            ROUTING_POINTS, IO_PORT, SIGNAL_ROUTER,
            MOD_INPUT_PORT, MOD_INPUT_SRC_MATRIX, MOD_OUTPUT_DST_MATRIX, MOD_OUTPUT_PORT, MOD_EQ, MOD_GEQ, MOD_XOVER,
            MOD_DANTE_TX, MOD_DANTE_RX, MOD_PRE_AMP_GAIN, MOD_MUTE, MOD_MIXER_MATRIX,
            BANK, SCENE, PRESET, GROUPMODE, DNET, RESPONSE,
            EXIT, CLOSE, OPEN, UPDATE, FOCUS, THEME, UPDATE_LANGUAGE,
            CloseDSPwindow, UpdateActiveParamater, UpdateVUmeter, ActivateWindow, ThemeChanged
        }

        /// <summary>
        /// XOVER_HPF_LINK to XOVER_LPF_FREQ stay one continuous range: the editors test it with
        /// &gt;= and &lt;=.
        /// </summary>
        public enum EQ_CMD
        {
            /// <summary>
            /// The range test covers XOVER_HPF_LINK = 7 through XOVER_LPF_FREQ = 14. Adding a
            /// member before or inside that span moves or widens it.
            /// </summary>
            EQ_FREQ, EQ_GAIN, EQ_Q, EQ_TYPE, EQ_BYPASS, EQ_ALL, WEQ_TF_LINK,
            XOVER_HPF_LINK, XOVER_HPF_TF, XOVER_HPF_LR, XOVER_HPF_FREQ,
            XOVER_LPF_LINK, XOVER_LPF_TF, XOVER_LPF_LR, XOVER_LPF_FREQ,
            HPFFREQ, HPFTYPE, HPFBYPASS, LPFFREQ, LPFTYPE, LPFBYPASS,
            DSP_OUT_HPF_FREQ, DSP_OUT_LPF_FREQ,
            GEQ_GAIN, GEQ_BYPASS,
            SEND_FIR_DATA, SEND_FIR_SWITCH
        }

        public enum Limiter_Param_Type
        {
            bypass, Threshold, Ratio, attack, hold, release, knee, type,
            ALL, LINK, enable, time_constant, decay,
            peakThreshold, peakHold, peakDecay, peakAll, rmsAll
        }

        public enum DEV_MODE
        {
            OFFLINE, ONLINE, BOOTMODE, BOOT, UPDATE, ENDREBOOT, LOCK, NOTREG
        }

        public enum Device_TYPE
        {
            NO_DATA, PicoRACK, PICO_RACK_D, DSTACK, MIXER, SIGNAL_CONDITIONER
        }

        public enum Language
        {
            English, Thai
        }

        public enum DSP_Responce
        {
            NONE
        }

        public enum GROUP_STATUS
        {
            DISABLE, ENABLE
        }

        public enum PGMconfigType
        {
            OverVuRate
        }

        public enum UserType
        {
            Guest, User, Admin
        }

        public enum SoftwareType
        {
            DSP_Control
        }

        /// <summary>
        /// An OEM is named by the model ID of its product; 0 is none.
        /// </summary>
        public enum OEMname : ushort
        {
            NONE = 0,
            /// <summary>
            /// 112 is the ID of AMP2 in DeviceModelLIB. The ushort base type matches
            /// Device_Model.ID.
            /// </summary>
            Phantom_Power = 112
        }

        public enum PC_MODE
        {
            OFFLINE, MASTER, SLAVE, SLAVE_SEND, Adv
        }

        public enum BlinkState
        {
            off, on, offline
        }

        public enum InputMode
        {
            /// <summary>
            /// Numbering starts at 1, so a zeroed field, default(InputMode), matches no named
            /// member until it is set.
            /// </summary>
            Normal = 1, Parallel = 2, Bridge = 3
        }

        public enum DigitalPortType
        {
            /// <summary>
            /// NONE is 0, the default of unset fields. TConvert.PortTypeConverter maps AES67,
            /// AESEBU and Bluetooth by name and every other member to PortType.Dante.
            /// </summary>
            NONE, DIGITAL_INPUT_4PIN, DIGITAL_OUTPUT_4PIN, Tributary, Dante, AES67, AESEBU, Bluetooth
        }

        /// <summary>
        /// Band numbers of the two crossover entries in an output EQ.
        /// </summary>
        public enum tag_OutXover
        {
            /// <summary>
            /// Explicit values, so reordering the enum does not change these band numbers.
            /// </summary>
            XOVER_2P2_FREQUENCY = 31,
            XOVER_2P4_FREQUENCY = 32
        }

        #endregion
    }
}
