using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// What the knobs and sliders share: a value kept inside its range, drawn by the subclass,
    /// and changed with the mouse (press and drag, or the wheel). Only a change made here calls
    /// UserChange, so a value set from code is not reported back unless the subclass says so.
    /// </summary>
    public abstract class KnobControl : UserControl
    {
        #region PROPERTY
        protected double min;
        protected double max = 100;
        protected double val;
        private Point dragStart;
        private double dragValue;
        private const double Thumb = 8;

        /// <summary>
        /// The range and the value as a plain knob or slider shows them; setting one redraws
        /// without reporting.
        /// </summary>
        public double MinValue
        {
            get { return min; }
            set { min = value; Show(val); }
        }
        public double MaxValue
        {
            get { return max; }
            set { max = value; Show(val); }
        }
        public double Value
        {
            get { return val; }
            set { Show(value); }
        }
        #endregion

        /// <summary>
        /// Stores v inside the range and redraws, without reporting it.
        /// </summary>
        protected void Show(double v)
        {
            val = Math.Max(min, Math.Min(max, v));
            InvalidateVisual();
        }

        /// <summary>
        /// Stores v inside the range and, when that changes the value, redraws and reports it.
        /// </summary>
        protected void Set(double v)
        {
            v = Math.Max(min, Math.Min(max, v));
            if (v != val)
            {
                Show(v);
                UserChange();
            }
        }

        /// <summary>
        /// Share of the range the value has reached, 0 at the minimum and 1 at the maximum.
        /// </summary>
        protected double Fraction
        {
            get { return max > min ? (val - min) / (max - min) : 0; }
        }

        /// <summary>
        /// The value the pointer asks for at p, after a press at start on startValue.
        /// </summary>
        protected abstract double ValueAt(Point p, Point start, double startValue);

        /// <summary>
        /// Change of one wheel notch.
        /// </summary>
        protected abstract double WheelStep { get; }

        /// <summary>
        /// Raises the subclass's change event with the value just set.
        /// </summary>
        protected abstract void UserChange();

        #region Mouse
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
            dragValue = val;
            CaptureMouse();
            Set(ValueAt(dragStart, dragStart, dragValue));
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Set(ValueAt(e.GetPosition(this), dragStart, dragValue));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Set(val + Math.Sign(e.Delta) * WheelStep);
            e.Handled = true;
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Size asked for when the layout leaves it open, kept inside what is available.
        /// </summary>
        protected Size Fit(Size available, double width, double height)
        {
            return new Size(Math.Min(width, available.Width), Math.Min(height, available.Height));
        }

        /// <summary>
        /// A clear face over the whole control, so a press anywhere on it is caught.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        /// <summary>
        /// A slider: a groove along the control, filled from the minimum end up to a thumb at
        /// share f of the way. fromStart puts the minimum at the left or top end, else at the
        /// right or bottom end.
        /// </summary>
        protected void DrawSlider(DrawingContext dc, Rect area, bool horizontal, bool fromStart, double f, Brush fill)
        {
            double len = (horizontal ? area.Width : area.Height) - Thumb;
            if (len <= 0)
            {
                return;
            }
            double pos = (fromStart ? f : 1 - f) * len;
            Brush groove = Foreground.Clone();
            groove.Opacity = 0.3;
            if (horizontal)
            {
                double y = area.Top + area.Height / 2;
                dc.DrawRectangle(groove, null, new Rect(area.Left + Thumb / 2, y - 2, len, 4));
                double a = area.Left + Thumb / 2 + pos;
                double b = fromStart ? area.Left + Thumb / 2 : area.Left + Thumb / 2 + len;
                dc.DrawRectangle(fill, null, new Rect(Math.Min(a, b), y - 2, Math.Abs(a - b), 4));
                dc.DrawRectangle(Foreground, null, new Rect(area.Left + pos, area.Top, Thumb, area.Height));
            }
            else
            {
                double x = area.Left + area.Width / 2;
                dc.DrawRectangle(groove, null, new Rect(x - 2, area.Top + Thumb / 2, 4, len));
                double a = area.Top + Thumb / 2 + pos;
                double b = fromStart ? area.Top + Thumb / 2 : area.Top + Thumb / 2 + len;
                dc.DrawRectangle(fill, null, new Rect(x - 2, Math.Min(a, b), 4, Math.Abs(a - b)));
                dc.DrawRectangle(Foreground, null, new Rect(area.Left, area.Top + pos, area.Width, Thumb));
            }
        }

        /// <summary>
        /// Share of the slider's travel at which p lies, 0 at the left or top end.
        /// </summary>
        protected double SliderShare(Point p, bool horizontal)
        {
            double len = (horizontal ? ActualWidth : ActualHeight) - Thumb;
            if (len <= 0)
            {
                return 0;
            }
            return Math.Max(0, Math.Min(1, ((horizontal ? p.X : p.Y) - Thumb / 2) / len));
        }
        #endregion
    }
}
