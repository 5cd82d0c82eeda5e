using System;
using System.Text;

namespace DSPcore.lib
{
    public static partial class kStruct
    {
        #region Program settings

        public class tag_UserData
        {
            public UserType user_type;
            public string client_id = "";
        }

        /// <summary>
        /// Settings of this program. SearchIP is where device searches go (the LAN broadcast by
        /// default); runs and tests point it and the ports at the machine that answers.
        /// </summary>
        public class tag_pgmConfig
        {
            public int VUrate = 100;
            public TimeSpan FloodTime = TimeSpan.FromMilliseconds(50);
            public Language Lang = Language.English;
            public byte[] Spare = new byte[8];
            public tag_UserData UserData = new tag_UserData();
            public string SearchIP = "255.255.255.255";
            public int DevicePort = 50100;
            public int DnetPort = 50200;
            public int PCport = 50300;
        }

        public static tag_pgmConfig pgmConfig = new tag_pgmConfig();

        /// <summary>
        /// Progress of a long job (window build, scene load) in percent. The UI reads Value,
        /// Header and Content; INCtab advances by TabValue; Finish ends the job and clears it for
        /// the next one.
        /// </summary>
        public class tag_ProcBar
        {
            public double Value;
            public double TabValue = 5;
            public string Header = "";
            public string Content = "";

            public void INCtab()
            {
                Value = Math.Min(100, Value + TabValue);
            }

            public void Finish()
            {
                Value = 0;
                Header = "";
                Content = "";
            }
        }

        public static tag_ProcBar ProcBar = new tag_ProcBar();

        public class tag_dbSlide
        {
            public double ValueMin;
            public double ValueMax;
        }

        /// <summary>
        /// dB range of the gain sliders, the same range TConvert.dbGainLog gives.
        /// </summary>
        public static tag_dbSlide dbSlide = new tag_dbSlide() { ValueMin = -60, ValueMax = 12 };

        /// <summary>
        /// dB step of one wheel notch or arrow key.
        /// </summary>
        public static double dbScrollStep = 0.5;

        /// <summary>
        /// When set, knob edits wait for a FloodTime tick before they are sent.
        /// </summary>
        public static bool isFloodTime = true;

        public static OEMname OEMid = OEMname.NONE;
        public static SoftwareType SWtype = SoftwareType.DSP_Control;

        /// <summary>
        /// Blink phase of the status LEDs, flipped by the level poll.
        /// </summary>
        public static int ledState;

        /// <summary>
        /// Set by the program's own checks; nothing here opens them.
        /// </summary>
        public static int VUrateRDY;
        public static bool EnableEQH;
        public static bool OnlineRDY;
        public static string CPUID_string = "";

        #endregion

        #region Helpers

        /// <summary>
        /// Name stored as a padded char array, as text without the padding.
        /// </summary>
        public static string trimChartoString(string name)
        {
            if (name == null)
            {
                return "";
            }
            return name.TrimEnd('\0', ' ');
        }

        public static string trimChartoString(char[] name)
        {
            return trimChartoString(name == null ? null : new string(name));
        }

        /// <summary>
        /// The module a device answer refers to, from its protocol code.
        /// </summary>
        public static MODULE_TYPE ModuleTypeConverter(tag_Device_RES res)
        {
            return BaseRawLib.CommandModule((BaseRawLib.RAW_CMD)res.cmd);
        }

        /// <summary>
        /// The side a device answer refers to, from its protocol code.
        /// </summary>
        public static IOside IOsideModuleConverter(tag_Device_RES res)
        {
            return BaseRawLib.CommandSide((BaseRawLib.RAW_CMD)res.cmd);
        }

        #endregion
    }
}
