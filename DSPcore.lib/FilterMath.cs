using System;

namespace DSPcore.lib
{
    /// <summary>
    /// Responses of the device's filters at FFTConstaint.SampleRate: the EQ bands and crossover
    /// sides as digital biquads (the audio EQ cookbook definitions), and windowed-sinc FIR
    /// filters.
    /// </summary>
    public static class FilterMath
    {
        #region EQ and crossover

        /// <summary>
        /// Gain in dB at f of an EQ band of type (index of EQconstaint.EQType) at f0 with gainDb
        /// and q.
        /// </summary>
        public static double EQbandDb(byte type, double f0, double gainDb, double q, double f)
        {
            double w0 = 2 * Math.PI * f0 / FFTConstaint.SampleRate;
            double cos = Math.Cos(w0);
            double alpha = Math.Sin(w0) / (2 * q);
            double A = Math.Pow(10, gainDb / 40);
            double sq = 2 * Math.Sqrt(A) * alpha;
            double w = 2 * Math.PI * f / FFTConstaint.SampleRate;
            switch (type)
            {
                case 1:
                    return BiquadDb(A * ((A + 1) - (A - 1) * cos + sq), 2 * A * ((A - 1) - (A + 1) * cos), A * ((A + 1) - (A - 1) * cos - sq),
                        (A + 1) + (A - 1) * cos + sq, -2 * ((A - 1) + (A + 1) * cos), (A + 1) + (A - 1) * cos - sq, w);
                case 2:
                    return BiquadDb(A * ((A + 1) + (A - 1) * cos + sq), -2 * A * ((A - 1) + (A + 1) * cos), A * ((A + 1) + (A - 1) * cos - sq),
                        (A + 1) - (A - 1) * cos + sq, 2 * ((A - 1) - (A + 1) * cos), (A + 1) - (A - 1) * cos - sq, w);
                case 3:
                    return BiquadDb(1, -2 * cos, 1, 1 + alpha, -2 * cos, 1 - alpha, w);
                default:
                    return BiquadDb(1 + alpha * A, -2 * cos, 1 - alpha * A, 1 + alpha / A, -2 * cos, 1 - alpha / A, w);
            }
        }

        /// <summary>
        /// Q of each section of a crossover type (index of EQconstaint.XoverType); 0 stands for a
        /// first-order section. Linkwitz-Riley types are Butterworth filters twice over.
        /// </summary>
        private static readonly double[][] XoverSections = new double[][]
        {
            new double[] { 0.7071 },
            new double[] { 0, 1 },
            new double[] { 0.5412, 1.3066 },
            new double[] { 0.5 },
            new double[] { 0.7071, 0.7071 },
            new double[] { 0.5412, 1.3066, 0.5412, 1.3066 }
        };

        /// <summary>
        /// Gain in dB at f of a high-pass or low-pass crossover side of type at fc.
        /// </summary>
        public static double XoverDb(bool highPass, byte type, double fc, double f)
        {
            double w0 = 2 * Math.PI * fc / FFTConstaint.SampleRate;
            double cos = Math.Cos(w0);
            double w = 2 * Math.PI * f / FFTConstaint.SampleRate;
            double db = 0;
            foreach (double q in XoverSections[Math.Min((int)type, XoverSections.Length - 1)])
            {
                if (q == 0)
                {
                    double K = Math.Tan(w0 / 2);
                    db += highPass ? BiquadDb(1, -1, 0, K + 1, K - 1, 0, w) : BiquadDb(K, K, 0, K + 1, K - 1, 0, w);
                }
                else
                {
                    double alpha = Math.Sin(w0) / (2 * q);
                    db += highPass ? BiquadDb((1 + cos) / 2, -(1 + cos), (1 + cos) / 2, 1 + alpha, -2 * cos, 1 - alpha, w)
                        : BiquadDb((1 - cos) / 2, 1 - cos, (1 - cos) / 2, 1 + alpha, -2 * cos, 1 - alpha, w);
                }
            }
            return db;
        }

        /// <summary>
        /// |H| in dB of b0 + b1 z^-1 + b2 z^-2 over a0 + a1 z^-1 + a2 z^-2 at angular frequency w.
        /// </summary>
        private static double BiquadDb(double b0, double b1, double b2, double a0, double a1, double a2, double w)
        {
            double num = b0 * b0 + b1 * b1 + b2 * b2 + 2 * (b0 * b1 + b1 * b2) * Math.Cos(w) + 2 * b0 * b2 * Math.Cos(2 * w);
            double den = a0 * a0 + a1 * a1 + a2 * a2 + 2 * (a0 * a1 + a1 * a2) * Math.Cos(w) + 2 * a0 * a2 * Math.Cos(2 * w);
            return 10 * Math.Log10(Math.Max(num, 1e-20) / den);
        }

        #endregion

        #region FIR

        /// <summary>
        /// Coefficients of a linear-phase low-pass or high-pass FIR filter with taps taps and its
        /// cutoff at fc: a sinc under a Hamming window, scaled to a gain of 1 in the pass band. The
        /// high-pass is the low-pass at SampleRate/2 - fc shifted up by half the sample rate.
        /// </summary>
        public static double[] WindowedSinc(bool highPass, double fc, int taps)
        {
            double ft = (highPass ? FFTConstaint.SampleRate / 2 - fc : fc) / FFTConstaint.SampleRate;
            double m = (taps - 1) / 2.0;
            double[] h = new double[taps];
            double sum = 0;
            for (int n = 0; n < taps; n++)
            {
                double x = n - m;
                double sinc = x == 0 ? 2 * ft : Math.Sin(2 * Math.PI * ft * x) / (Math.PI * x);
                h[n] = sinc * (0.54 - 0.46 * Math.Cos(2 * Math.PI * n / (taps - 1)));
                sum += h[n];
            }
            for (int n = 0; n < taps; n++)
            {
                h[n] /= sum;
                if (highPass && n % 2 == 1)
                {
                    h[n] = -h[n];
                }
            }
            return h;
        }

        #endregion
    }
}
