using System;
using System.Windows;
using System.Windows.Media;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// A small slider on its side over whole steps, MinValue at the left. A press or drag puts
    /// the thumb under the pointer, a wheel notch moves it one step; either raises
    /// evnValueChange. Setting Value from code only redraws.
    /// </summary>
    public class SmallSlider : KnobControl
    {
        #region PROPERTY
        public delegate void ValueChange(double Value);
        public event ValueChange evnValueChange;
        #endregion

        protected override double ValueAt(Point p, Point start, double startValue)
        {
            return Math.Round(min + SliderShare(p, true) * (max - min));
        }

        protected override double WheelStep
        {
            get { return 1; }
        }

        protected override void UserChange()
        {
            evnValueChange?.Invoke(val);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return Fit(constraint, 80, 14);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            DrawSlider(dc, new Rect(RenderSize), true, true, Fraction, Foreground);
        }
    }
}
