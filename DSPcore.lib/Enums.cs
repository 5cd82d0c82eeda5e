using System;

namespace DSPcore.lib
{
    #region Sides and commands

    /// <summary>
    /// Which part of a device a header or a command addresses.
    /// </summary>
    public enum IOside
    {
        none, Input, Output, DSP, AMP, AUX, MIXER, GENERATOR, PanelEQ,
        INPUT_ANALOG, INPUT_DIGITAL, OUTPUT_ANALOG, OUTPUT_DIGITAL, INPUT_DSP, OUTPUT_DSP,
        TX, RX
    }

    /// <summary>
    /// Tool commands the editors hand to the program.
    /// </summary>
    public enum kCOMMAND
    {
        OPEN, SET, RECALL, RESET, REFRESH, RELOAD,
        PASTE, SAVE_DATA, LOAD_DATA,
        EQ_COPY, EQ_PASTE, EQ_SAVE, EQ_LOAD,
        SET_SCENE, POSITION_SET
    }

    public delegate void ToolsCommand(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd);

    #endregion

    #region Channel states

    public enum kMUTE : byte
    {
        DSP_UNMUTE = 0,
        DSP_MUTE = 1
    }

    public enum kPHASE : byte
    {
        DSP_PHASE_NORMAL = 0,
        DSP_PHASE_REVERT = 1
    }

    /// <summary>
    /// BYPASS_OFF: the block processes; BYPASS_ON: it is bypassed; BYPASS_NONE: toggle.
    /// </summary>
    public enum kBYPASS : byte
    {
        BYPASS_OFF = 0,
        BYPASS_ON = 1,
        BYPASS_NONE = 2
    }

    public enum kSTATE : byte
    {
        OFF = 0,
        ON = 1
    }

    /// <summary>
    /// Indexes of pgmConfig.Spare.
    /// </summary>
    public enum kSparse
    {
        SHOW_INTERSYNC_PING
    }

    public enum Transfer_TYPE
    {
        SYSTEM_BUFFER, DEVICE_BUFFER, DISABLE_BUFFER, DeviceMACremove
    }

    #endregion

    #region Dynamics and EQ

    public enum LimiterType
    {
        RMS, Peak, TYPE1, TYPE3
    }

    public enum LimiterFormat
    {
        NO_LIM, PeakLimit, DynamicLimit, PEAK_RMS
    }

    public enum DynamicsType
    {
        Limiter, Compressor, Expand, Gate
    }

    public enum EQcmdType
    {
        FreqIndex
    }

    #endregion

    #region Dnet

    public enum DeviceStatus
    {
        Ready, ForUpdate, RecListChange, ReSetSubscribe, ReSetMAP
    }

    #endregion

    /// <summary>
    /// A group entry of the device card's group list.
    /// </summary>
    public class lstGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The last command a device acknowledged, by its protocol code.
    /// </summary>
    public struct tag_Device_RES
    {
        public byte cmd;

        public tag_Device_RES(byte code)
        {
            cmd = code;
        }
    }
}
