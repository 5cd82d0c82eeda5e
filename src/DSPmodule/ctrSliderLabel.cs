using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using DSP.Controls.Knob;
using DSPcore.lib;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// The upright gain slider of the gain modules over kStruct.dbSlide (-60 to +12 dB), with
    /// its dB scale written beside the groove. A user move raises evnSldChange with the slider
    /// position (0 to 100) and the gain in dB.
    /// </summary>
    public class ctrSliderLabel : KnobSlider
    {
        public delegate void SldChange(double sldValue, double logValue);
        public event SldChange evnSldChange;

        public ctrSliderLabel()
        {
            min = kStruct.dbSlide.ValueMin;
            max = kStruct.dbSlide.ValueMax;
        }

        protected override void UserChange()
        {
            base.UserChange();
            evnSldChange?.Invoke(TConvert.db2Value(val, 0, 100, min, max), val);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return Fit(constraint, 48, 160);
        }

        /// <summary>
        /// The groove and thumb take the right half; every 12 dB from the top is labelled on
        /// the left, level with the thumb's centre at that gain.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            double half = ActualWidth / 2;
            DrawSlider(dc, new Rect(half, 0, half, ActualHeight), false, false, Fraction, SLDbrush);
            double len = ActualHeight - 8;
            double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (double db = max; db >= min && len > 0; db -= 12)
            {
                FormattedText txt = new FormattedText(db.ToString("0"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), 9, Foreground, dip);
                double y = 4 + (max - db) / (max - min) * len - txt.Height / 2;
                dc.DrawText(txt, new Point(half - 2 - txt.Width, Math.Max(0, Math.Min(ActualHeight - txt.Height, y))));
            }
        }
    }
}
