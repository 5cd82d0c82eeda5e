using System;
using System.Text.Json;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    /// <summary>
    /// Conversions between device values, dB, slider and knob positions, bits and percentages.
    /// </summary>
    public static class TConvert
    {
        #region dB and positions

        /// <summary>
        /// Slider position in min..max for a dB value in vmin..vmax (linear in dB).
        /// </summary>
        public static double db2Value(double db, double min, double max, double vmin, double vmax)
        {
            db = Math.Max(vmin, Math.Min(vmax, db));
            return min + (db - vmin) * (max - min) / (vmax - vmin);
        }

        /// <summary>
        /// dB value in vmin..vmax for a slider position in min..max; the inverse of db2Value.
        /// </summary>
        public static double Value2db(double value, double min, double max, double vmin, double vmax)
        {
            value = Math.Max(min, Math.Min(max, value));
            return vmin + (value - min) * (vmax - vmin) / (max - min);
        }

        /// <summary>
        /// dB range of the gain sliders.
        /// </summary>
        public static tag_dbSlide dbGainLog()
        {
            return new tag_dbSlide() { ValueMin = dbSlide.ValueMin, ValueMax = dbSlide.ValueMax };
        }

        /// <summary>
        /// Knob position in sMin..sMax for a value in vMin..vMax on a logarithmic scale.
        /// </summary>
        public static double Slide2db(double value, int vMin, int vMax, int sMin, int sMax)
        {
            value = Math.Max(vMin, Math.Min(vMax, value));
            return sMin + (sMax - sMin) * Math.Log(value / vMin) / Math.Log((double)vMax / vMin);
        }

        /// <summary>
        /// Value in vMin..vMax for a knob position in sMin..sMax; the inverse of Slide2db.
        /// </summary>
        public static double db2Slide(double slide, int vMin, int vMax, int sMin, int sMax)
        {
            slide = Math.Max(sMin, Math.Min(sMax, slide));
            return vMin * Math.Pow((double)vMax / vMin, (slide - sMin) / (sMax - sMin));
        }

        /// <summary>
        /// Charge in percent of a battery between its empty and full voltages.
        /// </summary>
        public static double BatteryCalc(double volt, double high, double low)
        {
            if (high <= low)
            {
                return 0;
            }
            return Math.Max(0, Math.Min(100, (volt - low) * 100 / (high - low)));
        }

        /// <summary>
        /// value as a percentage of total.
        /// </summary>
        public static double percent(double value, double total)
        {
            if (total == 0)
            {
                return 0;
            }
            return value * 100 / total;
        }

        /// <summary>
        /// The value that is percent of total; the inverse of percent.
        /// </summary>
        public static double percent2Value(double percent, double total)
        {
            return percent * total / 100;
        }

        #endregion

        #region Bits and types

        public static bool GetUBit(UInt64 mask, byte bit)
        {
            return ((mask >> bit) & 1) == 1;
        }

        public static UInt64 SetUBit(UInt64 mask, byte bit, bool on)
        {
            if (on)
            {
                return mask | ((UInt64)1 << bit);
            }
            return mask & ~((UInt64)1 << bit);
        }

        public static PortType PortTypeConverter(DigitalPortType type)
        {
            switch (type)
            {
                case DigitalPortType.AES67:
                    return PortType.AES67;
                case DigitalPortType.AESEBU:
                    return PortType.AESEBU;
                case DigitalPortType.Bluetooth:
                    return PortType.Bluetooth;
                default:
                    return PortType.Dante;
            }
        }

        #endregion

        #region Copies

        public static JsonSerializerOptions JsonOption = new JsonSerializerOptions() { IncludeFields = true };

        /// <summary>
        /// A deep copy through the same JSON form the device link uses.
        /// </summary>
        public static T Clone<T>(T value)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, JsonOption), JsonOption);
        }

        #endregion
    }
}
