using System;
using System.Windows;
using System.Windows.Media;
using DSPcore.lib;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// An upright gain slider in dB, MaxDBvalue at the top and MinDBvalue at the bottom, filled
    /// from the bottom in SLDbrush. A press or drag puts the thumb under the pointer (0.1 dB
    /// steps), a wheel notch moves it by kStruct.dbScrollStep; either raises evnValueChange.
    /// Setting dbValue from code only redraws.
    /// </summary>
    public class KnobSlider : KnobControl
    {
        #region PROPERTY
        public delegate void ValueChange(double dbValue);
        public event ValueChange evnValueChange;
        /// <summary>
        /// True lays the slider on its side, MaxDBvalue at the left.
        /// </summary>
        protected bool horizontal;
        /// <summary>
        /// True makes a dbValue set from code raise evnValueChange as well.
        /// </summary>
        protected bool reportSet;
        private Brush sldBrush;

        public KnobSlider()
        {
            min = -60;
            max = 0;
        }

        public double MinDBvalue
        {
            get { return min; }
            set { min = value; Show(val); }
        }
        public double MaxDBvalue
        {
            get { return max; }
            set { max = value; Show(val); }
        }
        public double dbValue
        {
            get { return val; }
            set
            {
                if (reportSet)
                {
                    Set(value);
                }
                else
                {
                    Show(value);
                }
            }
        }
        /// <summary>
        /// Colour of the filled part; the text colour until one is given.
        /// </summary>
        public Brush SLDbrush
        {
            get { return sldBrush ?? Foreground; }
            set { sldBrush = value; InvalidateVisual(); }
        }
        #endregion

        protected override double ValueAt(Point p, Point start, double startValue)
        {
            return Math.Round(max - SliderShare(p, horizontal) * (max - min), 1);
        }

        protected override double WheelStep
        {
            get { return kStruct.dbScrollStep; }
        }

        protected override void UserChange()
        {
            evnValueChange?.Invoke(val);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return horizontal ? Fit(constraint, 120, 16) : Fit(constraint, 16, 120);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            DrawSlider(dc, new Rect(RenderSize), horizontal, false, Fraction, SLDbrush);
        }
    }
}
