using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DSP.Controls
{
    /// <summary>
    /// A level meter of BlockNumber lamps: posvalue (0 to Maximum) lights them from the bottom,
    /// or from the left when vuOrientation is set; the top tenth is red and the quarter below
    /// it yellow. With isLimit a side strip shows LimitValue, the limiter's level.
    /// DisableVU darkens the meter until the next posvalue.
    /// </summary>
    public class ctrLevelMeter : UserControl
    {
        #region PROPERTY
        /// <summary>
        /// True lays the meter on its side.
        /// </summary>
        public bool vuOrientation { get; set; }
        public int BlockNumber { get; set; } = 16;
        public double Maximum { get; set; } = 96;
        /// <summary>
        /// Read with the next posvalue, so set it first.
        /// </summary>
        public bool isLimit { get; set; }
        public int LimitValue { get; set; }
        private int level;
        private bool disabled;

        public int posvalue
        {
            get { return level; }
            set
            {
                level = value;
                disabled = false;
                InvalidateVisual();
            }
        }
        #endregion

        public void DisableVU()
        {
            level = 0;
            disabled = true;
            InvalidateVisual();
        }

        /// <summary>
        /// Five pixels a lamp along the meter, eight across, when the layout leaves it open.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double along = BlockNumber * 5;
            Size s = vuOrientation ? new Size(along, 8) : new Size(8, along);
            return new Size(Math.Min(s.Width, constraint.Width), Math.Min(s.Height, constraint.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double along = vuOrientation ? ActualWidth : ActualHeight;
            double across = vuOrientation ? ActualHeight : ActualWidth;
            if (BlockNumber <= 0 || along <= 0 || across <= 0)
            {
                return;
            }
            // The limit strip takes the last third across the meter.
            double lamp = isLimit ? across * 2 / 3 : across;
            double size = along / BlockNumber;
            int lit = (int)Math.Round(BlockNumber * Math.Max(0, Math.Min(Maximum, level)) / Maximum);
            int limLit = (int)Math.Round(BlockNumber * Math.Max(0, Math.Min(Maximum, LimitValue)) / Maximum);
            Brush off = new SolidColorBrush(Color.FromRgb(0x30, 0x30, 0x30));
            for (int i = 0; i < BlockNumber; i++)
            {
                Brush b = off;
                if (i < lit)
                {
                    b = i >= BlockNumber * 0.9 ? Brushes.Red : i >= BlockNumber * 0.65 ? Brushes.Yellow : Brushes.LimeGreen;
                }
                double pos = vuOrientation ? i * size : along - (i + 1) * size;
                dc.DrawRectangle(b, null, Block(pos, size - 1, 0, lamp));
                if (isLimit)
                {
                    dc.DrawRectangle(i < limLit ? Brushes.Orange : off, null, Block(pos, size - 1, lamp, across - lamp));
                }
            }
            if (disabled)
            {
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), null, new Rect(RenderSize));
            }
        }

        /// <summary>
        /// The rectangle at pos along the meter and at cross across it.
        /// </summary>
        private Rect Block(double pos, double length, double cross, double width)
        {
            length = Math.Max(0, length);
            return vuOrientation ? new Rect(pos, cross, length, width) : new Rect(cross, pos, width, length);
        }
    }
}
