using System;

namespace DSPcore.lib
{
    /// <summary>
    /// Ranges of the dynamics parameters: threshold in dB, times in ms, knee in dB.
    /// </summary>
    public static class DynamicConstaint
    {
        public const short ThreshMin = -60;
        public const short ThreshMax = 24;
        public const ushort AttackMin = 1;
        public const ushort AttackMax = 500;
        public const ushort HoldMin = 0;
        public const ushort HoldMax = 500;
        public const ushort ReleaseMin = 5;
        public const ushort ReleaseMax = 2000;
        public const ushort KneeMin = 0;
        public const ushort KneeMax = 12;
    }

    /// <summary>
    /// The frequency grid of the EQ and crossover editors: 1/12 octave steps from 20 Hz to
    /// 20 kHz.
    /// </summary>
    public static class FFTConstaint
    {
        public static readonly double[] FreqTable = MakeFreqTable();

        private static double[] MakeFreqTable()
        {
            int n = (int)Math.Round(12 * Math.Log(1000, 2)) + 1;
            double[] table = new double[n];
            for (int i = 0; i < n; i++)
            {
                table[i] = Math.Round(20 * Math.Pow(2, i / 12.0), 1);
            }
            table[n - 1] = 20000;
            return table;
        }

        /// <summary>
        /// Index of the table frequency nearest to freq.
        /// </summary>
        public static int GetIndex(double freq)
        {
            int best = 0;
            for (int i = 1; i < FreqTable.Length; i++)
            {
                if (Math.Abs(FreqTable[i] - freq) < Math.Abs(FreqTable[best] - freq))
                {
                    best = i;
                }
            }
            return best;
        }
    }

    /// <summary>
    /// Names of the EQ and crossover filter types, and the band count of a channel EQ.
    /// </summary>
    public static class EQconstaint
    {
        public const int BandNum = 8;
        public const short GainMin = -1500;
        public const short GainMax = 1500;
        public const ushort QMin = 30;
        public const ushort QMax = 2000;
        public static readonly string[] XoverType = new string[] { "BW 12", "BW 18", "BW 24", "LR 12", "LR 24", "LR 48" };
        public static readonly string[] EQType = new string[] { "PEQ", "LOW SHELF", "HIGH SHELF", "NOTCH" };
    }
}
