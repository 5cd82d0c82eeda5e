/*
 * Checks FilterMath's dB formulas at chosen points: EQ band gains at and away from their
 * frequency, crossover gains at and away from the cutoff, and sums of windowed-sinc FIR taps.
 */
using System;
using DSPcore.lib;
using Xunit;

namespace DSP.Tests
{
    public class FilterTests
    {
        [Fact]
        public void PeakingBandReachesItsGainAtItsCentreOnly()
        {
            // The last Assert.Equal argument is decimal places; type 0 reaches the full 6 dB at
            // 1000 Hz and about 0 dB at 20 Hz.
            Assert.Equal(6, FilterMath.EQbandDb(0, 1000, 6, 1.41, 1000), 2);
            Assert.Equal(0, FilterMath.EQbandDb(0, 1000, 6, 1.41, 20), 1);
            Assert.True(FilterMath.EQbandDb(3, 1000, 0, 2, 1000) < -40);
        }

        [Fact]
        public void ShelvesLiftTheirOwnEndAndLeaveTheOther()
        {
            Assert.Equal(6, FilterMath.EQbandDb(1, 500, 6, 0.7, 20), 1);
            Assert.Equal(0, FilterMath.EQbandDb(1, 500, 6, 0.7, 20000), 1);
            Assert.Equal(-6, FilterMath.EQbandDb(2, 2000, -6, 0.7, 20000), 1);
            Assert.Equal(0, FilterMath.EQbandDb(2, 2000, -6, 0.7, 20), 1);
        }

        [Fact]
        public void ButterworthSidesAreDown3dBAndLinkwitzRiley6dBAtTheCutoff()
        {
            // -3.01 dB is 20·log10(1/√2) and -6.02 dB is 20·log10(1/2), the cutoff gains expected
            // for types 0 to 2 and type 4.
            Assert.Equal(-3.01, FilterMath.XoverDb(true, 0, 1000, 1000), 2);
            Assert.Equal(-3.01, FilterMath.XoverDb(false, 1, 1000, 1000), 2);
            Assert.Equal(-3.01, FilterMath.XoverDb(true, 2, 1000, 1000), 2);
            Assert.Equal(-6.02, FilterMath.XoverDb(false, 4, 1000, 1000), 2);
            // The false side passes 20 Hz at 0 dB with a 1000 Hz cutoff, so it is the low-pass
            // side; at 4000 Hz type 5 sits over 50 dB below type 0.
            Assert.Equal(0, FilterMath.XoverDb(false, 5, 1000, 20), 2);
            Assert.True(FilterMath.XoverDb(false, 5, 1000, 4000) < FilterMath.XoverDb(false, 0, 1000, 4000) - 50);
        }

        [Fact]
        public void FirLowPassPassesDcAndHighPassPassesNyquistOnly()
        {
            double[] lp = FilterMath.WindowedSinc(false, 1000, 512);
            double[] hp = FilterMath.WindowedSinc(true, 1000, 511);
            double lpDc = 0, hpDc = 0, hpNyq = 0;
            // A plain tap sum is the gain at DC and an alternating-sign sum the gain at Nyquist,
            // hence 1, 1 and near 0.
            for (int n = 0; n < lp.Length; n++) lpDc += lp[n];
            for (int n = 0; n < hp.Length; n++)
            {
                hpDc += hp[n];
                hpNyq += n % 2 == 0 ? hp[n] : -hp[n];
            }
            Assert.Equal(512, lp.Length);
            Assert.Equal(1, lpDc, 9);
            Assert.Equal(1, hpNyq, 9);
            Assert.True(Math.Abs(hpDc) < 0.01);
        }
    }
}
