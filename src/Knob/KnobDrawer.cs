using System;
using System.Windows;
using System.Windows.Media;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// A round knob from MinValue to MaxValue, turned in whole steps by dragging up or down (the
    /// whole range in 200 pixels) or by the wheel (one step a notch). A turn raises
    /// evnValueChange with the new value; setting Value from code only redraws.
    /// </summary>
    public class KnobDrawer : KnobControl
    {
        #region PROPERTY
        public delegate void ValueChange(int DeviceID, double Value);
        public event ValueChange evnValueChange;
        /// <summary>
        /// Handed back as the first argument of evnValueChange.
        /// </summary>
        public int DeviceID;
        #endregion

        protected override double ValueAt(Point p, Point start, double startValue)
        {
            return startValue + Math.Round((start.Y - p.Y) * (max - min) / 200);
        }

        protected override double WheelStep
        {
            get { return 1; }
        }

        protected override void UserChange()
        {
            evnValueChange?.Invoke(DeviceID, val);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return Fit(constraint, 40, 40);
        }

        /// <summary>
        /// The knob turns through 270 degrees, from bottom left (MinValue) to bottom right
        /// (MaxValue): a faint groove, the reached part of it, and a pointer.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Point c = new Point(ActualWidth / 2, ActualHeight / 2);
            double r = Math.Min(ActualWidth, ActualHeight) / 2 - 3;
            if (r <= 0)
            {
                return;
            }
            Brush groove = Foreground.Clone();
            groove.Opacity = 0.3;
            double angle = 135 + 270 * Fraction;
            dc.DrawGeometry(null, new Pen(groove, 3), Arc(c, r, 135, 405));
            if (angle > 135)
            {
                dc.DrawGeometry(null, new Pen(Foreground, 3), Arc(c, r, 135, angle));
            }
            double rad = angle * Math.PI / 180;
            dc.DrawLine(new Pen(Foreground, 2), new Point(c.X + r * 0.3 * Math.Cos(rad), c.Y + r * 0.3 * Math.Sin(rad)), new Point(c.X + r * Math.Cos(rad), c.Y + r * Math.Sin(rad)));
        }

        /// <summary>
        /// Arc of radius r round c, clockwise from angle a to angle b (degrees, 0 pointing right).
        /// </summary>
        private static Geometry Arc(Point c, double r, double a, double b)
        {
            double ra = a * Math.PI / 180;
            double rb = b * Math.PI / 180;
            StreamGeometry g = new StreamGeometry();
            using (StreamGeometryContext ctx = g.Open())
            {
                ctx.BeginFigure(new Point(c.X + r * Math.Cos(ra), c.Y + r * Math.Sin(ra)), false, false);
                ctx.ArcTo(new Point(c.X + r * Math.Cos(rb), c.Y + r * Math.Sin(rb)), new Size(r, r), 0, b - a > 180, SweepDirection.Clockwise, true, false);
            }
            g.Freeze();
            return g;
        }
    }
}
