using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DSPcore.lib;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// The transfer curve of a dynamics block: input level across, output level up, both from
    /// DynamicConstaint.ThreshMin to ThreshMax dB. Above ThresholdPos a limiter holds the output
    /// and a compressor divides the rise by Ratio, both rounded over a Knee dB wide; below it an
    /// expander doubles the fall and a gate shuts. A press or drag raises evnValueChange with
    /// the input level under the pointer as the new threshold; the owner stores it and sets
    /// ThresholdPos. Each value set redraws, unless BreakRedraw holds the drawing for one Redraw
    /// at the end.
    /// </summary>
    public class DynamicDrawer : FrameworkElement
    {
        #region PROPERTY
        public delegate void ValueChange(int DeviceID, double Value);
        public event ValueChange evnValueChange;
        /// <summary>
        /// Handed back as the first argument of evnValueChange.
        /// </summary>
        public int DeviceID;
        public bool BreakRedraw;

        private double threshold;
        private double ratio = 1;
        private double knee;
        private DynamicsType dynType;

        public double ThresholdPos
        {
            get { return threshold; }
            set { threshold = value; Redraw(); }
        }
        public double Ratio
        {
            get { return ratio; }
            set { ratio = value; Redraw(); }
        }
        public double Knee
        {
            get { return knee; }
            set { knee = value; Redraw(); }
        }
        public DynamicsType ctrDynamicType
        {
            get { return dynType; }
            set { dynType = value; Redraw(); }
        }
        #endregion

        public void Redraw()
        {
            if (!BreakRedraw)
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Output level in dB for an input level x.
        /// </summary>
        private double Out(double x)
        {
            double t = threshold;
            switch (dynType)
            {
                case DynamicsType.Expand:
                    return x >= t ? x : t + (x - t) * 2;
                case DynamicsType.Gate:
                    return x >= t ? x : double.NegativeInfinity;
                default:
                    double slope = dynType == DynamicsType.Limiter ? 0 : 1 / Math.Max(1, ratio);
                    if (x - t <= -knee / 2)
                    {
                        return x;
                    }
                    if (x - t >= knee / 2)
                    {
                        return t + (x - t) * slope;
                    }
                    return x + (slope - 1) * Math.Pow(x - t + knee / 2, 2) / (2 * knee);
            }
        }

        #region Scale and mouse
        private const double Min = DynamicConstaint.ThreshMin;
        private const double Max = DynamicConstaint.ThreshMax;

        private Point At(double x, double y)
        {
            y = Math.Max(Min, Math.Min(Max, y));
            return new Point((x - Min) / (Max - Min) * ActualWidth, (Max - y) / (Max - Min) * ActualHeight);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            Drag(e);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Drag(e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
        }

        private void Drag(MouseEventArgs e)
        {
            if (ActualWidth <= 0)
            {
                return;
            }
            double t = Math.Round(Min + e.GetPosition(this).X / ActualWidth * (Max - Min));
            t = Math.Max(Min, Math.Min(Max, t));
            if (t != threshold)
            {
                evnValueChange?.Invoke(DeviceID, t);
            }
        }
        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Min(120, availableSize.Width), Math.Min(120, availableSize.Height));
        }

        /// <summary>
        /// A 12 dB grid, the 1:1 line, the curve and a dot at the threshold.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            Pen grid = new Pen(new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)), 1);
            for (double db = Max; db >= Min; db -= 12)
            {
                dc.DrawLine(grid, At(db, Min), At(db, Max));
                dc.DrawLine(grid, At(Min, db), At(Max, db));
            }
            dc.DrawLine(grid, At(Min, Min), At(Max, Max));
            StreamGeometry g = new StreamGeometry();
            using (StreamGeometryContext ctx = g.Open())
            {
                ctx.BeginFigure(At(Min, Out(Min)), false, false);
                for (double x = Min + 0.5; x <= Max; x += 0.5)
                {
                    ctx.LineTo(At(x, Out(x)), true, false);
                }
            }
            g.Freeze();
            dc.DrawGeometry(null, new Pen(Brushes.DeepSkyBlue, 2), g);
            dc.DrawEllipse(Brushes.Orange, null, At(threshold, Out(threshold)), 4, 4);
        }
    }
}
