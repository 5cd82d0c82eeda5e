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
        /// <summary>
        /// Sample rate of the devices' DSP in Hz: the EQ curves and the FIR filters are computed
        /// at it.
        /// </summary>
        public const double SampleRate = 48000;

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
            return NearestIndex(FreqTable, freq);
        }

        /// <summary>
        /// Index of the entry of table nearest to value.
        /// </summary>
        internal static int NearestIndex(double[] table, double value)
        {
            int best = 0;
            for (int i = 1; i < table.Length; i++)
            {
                if (Math.Abs(table[i] - value) < Math.Abs(table[best] - value))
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

        /// <summary>
        /// The Q steps of the EQ knobs and of the graph's wheel: 69 even steps on a log scale from
        /// QMin to QMax, rounded to the 1/100 the device keeps.
        /// </summary>
        public static readonly double[] QTable = MakeQTable();

        /// <summary>
        /// Centre frequencies in Hz of the 31 graphic EQ sections, a third of an octave apart, and
        /// the Q of a section a third of an octave wide.
        /// </summary>
        public static readonly double[] GEQFreq = new double[]
        {
            20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630,
            800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000
        };
        public const double GEQ_Q = 4.32;

        private static double[] MakeQTable()
        {
            double[] table = new double[69];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = Math.Round(QMin * Math.Pow((double)QMax / QMin, i / (table.Length - 1.0))) / 100;
            }
            return table;
        }

        /// <summary>
        /// Index of the QTable step nearest to q.
        /// </summary>
        public static int QIndex(double q)
        {
            return FFTConstaint.NearestIndex(QTable, q);
        }
    }
}
