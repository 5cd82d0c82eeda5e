using System;

namespace DSPcore.lib
{
    /// <summary>
    /// Channel data as a device keeps it. The same records sit in the device table
    /// (DSPdata.arrDevice) and in the group table (ManageGroup.arrGroupDevice).
    /// </summary>
    public static class DataStruct
    {
        #region Enums

        public enum tag_Channel_Data_type
        {
            FIR
        }

        public enum PortType
        {
            Analog, Dante, AES67, AESEBU, Bluetooth
        }

        public enum DynamicsCMD
        {
            Threshold, Ratio, Attack, Hold, Release
        }

        public enum Pitch_ShiftCmd
        {
            PITCHSHIFT_VALUES, PITCHSHIFT_BYPASS
        }

        #endregion

        #region Channel records

        /// <summary>
        /// One parametric EQ band: freq in Hz, gain in 1/100 dB, q in 1/100, type an index into
        /// EQconstaint.EQType, bypass 1 when the band is off.
        /// </summary>
        public class tag_eq_band
        {
            public ushort freq = 1000;
            public short gain;
            public ushort q = 141;
            public byte type;
            public byte bypass;
        }

        /// <summary>
        /// Crossover of one channel: frequencies in Hz, types index EQconstaint.XoverType, bypass
        /// is 1 when the filter is off.
        /// </summary>
        public class tag_crossover
        {
            public ushort HPFfreq = 20;
            public byte HPFtype;
            public byte HPFbypass = 1;
            public ushort LPFfreq = 20000;
            public byte LPFtype;
            public byte LPFbypass = 1;
        }

        /// <summary>
        /// Delay in 1/100 ms; bypass is 1 when the delay is off.
        /// </summary>
        public class tag_delay
        {
            public ushort time;
            public byte bypass = 1;
        }

        public class tag_peak_limit
        {
            public byte bypass = 1;
            public short threshold;
            public ushort hold = 10;
            public ushort decay = 100;
        }

        public class tag_rms_limit
        {
            public byte bypass = 1;
            public short threshold;
            public ushort rms_tc = 50;
            public ushort decay = 10;
        }

        /// <summary>
        /// Dynamics block (compressor, limiter, expander, gate) kept in the device detail.
        /// </summary>
        public class tag_dynamic
        {
            public byte bypass = 1;
            public short threshold;
            public ushort ratio = 100;
            public ushort attack = 10;
            public ushort hold = 10;
            public ushort release = 100;
            public ushort knee;
            public byte type;
        }

        /// <summary>
        /// Pitch shift (anti feedback): val is -1000..1000, 1/10 %.
        /// </summary>
        public class tag_afs
        {
            public short val;
            public byte bypass = 1;
        }

        public class tag_fir
        {
            public float[] fir_coefs = new float[0];
        }

        /// <summary>
        /// Gains are in 1/100 dB; Mute and pol hold kMUTE and kPHASE values; Link is the link
        /// group (0 unlinked); SendTO is the matrix mask of the outputs an input feeds, or the
        /// port mask an output feeds; input_select is 1-based, 0 none.
        /// </summary>
        public class tag_InputData
        {
            public char[] name = new char[16];
            public short gain;
            public byte Mute;
            public byte pol;
            public byte Link;
            public UInt64 SendTO;
            public byte input_select;
            public tag_eq_band[] EQ = NewEQ();
            public byte EQbypass;
            public short[] GEQ = new short[31];
            public byte GEQbypass;
            public tag_delay delay = new tag_delay();
        }

        public class tag_OutputData
        {
            public char[] name = new char[16];
            public short Gain;
            public byte Mute;
            public byte pol;
            public byte Link;
            public UInt64 SendTO;
            public byte input_select;
            public byte FirBypass = 1;
            public tag_peak_limit peak_limit = new tag_peak_limit();
            public tag_rms_limit rms_limit = new tag_rms_limit();
            public tag_crossover xover = new tag_crossover();
            public tag_eq_band[] EQ = NewEQ();
            public byte EQbypass;
            public short[] GEQ = new short[31];
            public byte GEQbypass;
            public tag_delay delay = new tag_delay();
        }

        /// <summary>
        /// A physical port: gain in 1/100 dB, Mute and Phase as kMUTE and kPHASE, Link group.
        /// </summary>
        public class tag_port
        {
            public short gain;
            public byte Mute;
            public byte Phase;
            public byte Link;
        }

        public static tag_eq_band[] NewEQ()
        {
            tag_eq_band[] eq = new tag_eq_band[EQconstaint.BandNum];
            for (int i = 0; i < eq.Length; i++)
            {
                eq[i] = new tag_eq_band();
                eq[i].freq = (ushort)FFTConstaint.FreqTable[FFTConstaint.FreqTable.Length * (i + 1) / (eq.Length + 1)];
            }
            return eq;
        }

        #endregion
    }
}
