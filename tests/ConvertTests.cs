/*
 * Checks TConvert's helpers with fixed numbers: dB against slider position, a logarithmic ratio
 * knob, battery percent, and single bits of a 64-bit mask. Mappings are tested at their ends and,
 * where an inverse exists, by a round trip.
 */
using System;
using DSPcore.lib;
using Xunit;

namespace DSP.Tests
{
    public class ConvertTests
    {
        [Fact]
        public void SliderAndDbMapBothWaysAndClampAtTheEnds()
        {
            Assert.Equal(0, TConvert.db2Value(-60, 0, 10, -60, 12), 6);
            // 40 lies past the top of the -60 to 12 range, so it clamps to the slider maximum of
            // 10.
            Assert.Equal(10, TConvert.db2Value(40, 0, 10, -60, 12), 6);
            Assert.Equal(-6, TConvert.Value2db(TConvert.db2Value(-6, 0, 10, -60, 12), 0, 10, -60, 12), 6);
        }

        [Fact]
        public void RatioKnobIsLogarithmicAndInvertible()
        {
            Assert.Equal(1, TConvert.Slide2db(1, 1, 100, 1, 100), 6);
            Assert.Equal(100, TConvert.Slide2db(100, 1, 100, 1, 100), 6);
            // On a log scale from 1 to 100, slider 10 sits halfway (log 10 / log 100 = 0.5),
            // giving 1 + 0.5 × 99 = 50.5.
            Assert.Equal(50.5, TConvert.Slide2db(10, 1, 100, 1, 100), 6);
            Assert.Equal(4.0, TConvert.db2Slide(TConvert.Slide2db(4, 1, 100, 1, 100), 1, 100, 1, 100), 6);
        }

        [Fact]
        public void BatteryPercentStaysWithinItsRange()
        {
            Assert.Equal(0, TConvert.BatteryCalc(9, 12.6, 10.5));
            Assert.Equal(100, TConvert.BatteryCalc(13, 12.6, 10.5));
            // 11.55 lies midway between 10.5 and 12.6, so the result is 50 percent.
            Assert.Equal(50, TConvert.BatteryCalc(11.55, 12.6, 10.5), 6);
        }

        [Fact]
        public void MaskBitsSetAndClearOnlyTheirOwnBit()
        {
            UInt64 mask = TConvert.SetUBit(0, 63, true);
            mask = TConvert.SetUBit(mask, 2, true);
            Assert.True(TConvert.GetUBit(mask, 63));
            Assert.False(TConvert.GetUBit(mask, 3));
            Assert.Equal((UInt64)1 << 63, TConvert.SetUBit(mask, 2, false));
        }
    }
}
