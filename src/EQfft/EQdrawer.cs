using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.EQfft
{
	/// <summary>
	/// The response graph of an EQ: 20 Hz to 20 kHz across, -18 to +18 dB up, with the curve an
	/// EQfftGenerator computed and a handle per band it was given. EQ bands (0 to BandNumber-1)
	/// sit at their frequency and gain, the crossover sides (31 HPF, 32 LPF) at their cutoff on
	/// the -3 dB line. Dragging a handle raises onFFTMouseMoveEvent with the frequency in Hz of
	/// the FFTConstaint.FreqTable step under the pointer and, for a band, the gain there in 1/100
	/// dB (half-dB steps); the wheel over a band steps its Q index in EQconstaint.QTable. -101
	/// marks a value the gesture leaves as it is, -100 in qindex a crossover side, which has no
	/// Q. The owner stores the value and draws the graph again.
	/// </summary>
	public class EQdrawer : DrawerControl
	{
		#region PROPERTY
		public delegate void FFTMouseMove(int freqindex, int gainindex, int qindex, int pkindex, MouseEventArgs e);
		public event FFTMouseMove onFFTMouseMoveEvent;

		/// <summary>
		/// Number of EQ bands that get a handle.
		/// </summary>
		public int BandNumber { get; set; }
		/// <summary>
		/// Shades the width of each EQ band, from its Q.
		/// </summary>
		public bool DrawQblock { get; set; }
		/// <summary>
		/// Gain lines every 3 dB instead of every 6 dB.
		/// </summary>
		public bool DrawHighResGline { get; set; }

		/// <summary>
		/// The frequencies the curve is computed at: 1/24 octave steps from 20 Hz to 20 kHz.
		/// </summary>
		public static readonly double[] CurveFreq = MakeCurveFreq();

		private const double MaxDb = 18;
		private const int Unchanged = -101;
		private const int NoQ = -100;
		private double[] curve = new double[0];
		private readonly Dictionary<int, EQbandParam> handles = new Dictionary<int, EQbandParam>();
		private int dragBand = -1;
		#endregion

		private static double[] MakeCurveFreq()
		{
			double[] f = new double[241];
			for (int i = 0; i < f.Length; i++)
			{
				f[i] = 20 * Math.Pow(1000, i / (f.Length - 1.0));
			}
			return f;
		}

		/// <summary>
		/// The response in dB at CurveFreq, from EQfftGenerator.setFFTAdapter.
		/// </summary>
		internal void SetCurve(double[] db)
		{
			curve = db;
		}

		internal void SetHandle(int band, EQbandParam param)
		{
			handles[band] = param;
		}

		#region Scale
		private static bool IsXover(int band)
		{
			return band == (int)tag_OutXover.XOVER_2P2_FREQUENCY || band == (int)tag_OutXover.XOVER_2P4_FREQUENCY;
		}

		private double X(double freq)
		{
			return ActualWidth * Math.Log(freq / 20) / Math.Log(1000);
		}

		private double Y(double db)
		{
			db = Math.Max(-MaxDb, Math.Min(MaxDb, db));
			return ActualHeight / 2 * (1 - db / MaxDb);
		}

		private bool Shown(int band)
		{
			return band < BandNumber || IsXover(band);
		}

		private Point HandlePoint(int band, EQbandParam p)
		{
			return new Point(X(p.Freq), Y(IsXover(band) ? -3 : p.Gain));
		}

		/// <summary>
		/// The shown handle within 8 pixels of p, -1 when there is none.
		/// </summary>
		private int HandleAt(Point p)
		{
			int best = -1;
			double bestDist = 8;
			foreach (KeyValuePair<int, EQbandParam> h in handles)
			{
				double d = (HandlePoint(h.Key, h.Value) - p).Length;
				if (Shown(h.Key) && d <= bestDist)
				{
					best = h.Key;
					bestDist = d;
				}
			}
			return best;
		}
		#endregion

		#region Mouse
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			dragBand = HandleAt(e.GetPosition(this));
			if (dragBand >= 0)
			{
				CaptureMouse();
				e.Handled = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (dragBand < 0 || !IsMouseCaptured || ActualWidth <= 0)
			{
				return;
			}
			Point p = e.GetPosition(this);
			double freq = 20 * Math.Pow(1000, Math.Max(0, Math.Min(1, p.X / ActualWidth)));
			int hz = (int)Math.Round(FFTConstaint.FreqTable[FFTConstaint.GetIndex(freq)]);
			if (IsXover(dragBand))
			{
				onFFTMouseMoveEvent?.Invoke(hz, Unchanged, NoQ, dragBand, e);
				return;
			}
			double db = (1 - 2 * p.Y / ActualHeight) * MaxDb;
			int gain = (int)Math.Max(EQconstaint.GainMin, Math.Min(EQconstaint.GainMax, Math.Round(db * 2) * 50));
			onFFTMouseMoveEvent?.Invoke(hz, gain, Unchanged, dragBand, e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			ReleaseMouseCapture();
			dragBand = -1;
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			int band = HandleAt(e.GetPosition(this));
			if (band < 0 || IsXover(band))
			{
				return;
			}
			int q = EQconstaint.QIndex(handles[band].Q) + Math.Sign(e.Delta);
			q = Math.Max(0, Math.Min(EQconstaint.QTable.Length - 1, q));
			onFFTMouseMoveEvent?.Invoke(Unchanged, Unchanged, q, band, e);
			e.Handled = true;
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Grid with labels, the bands' widths, the curve, then the handles: filled while the
		/// band works, hollow while it is bypassed.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			double w = ActualWidth;
			double h = ActualHeight;
			if (w <= 0 || h <= 0)
			{
				return;
			}
			dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
			Brush faint = Foreground.Clone();
			faint.Opacity = 0.25;
			Pen grid = new Pen(faint, 1);
			double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
			Typeface face = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
			foreach (double f in new double[] { 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000 })
			{
				dc.DrawLine(grid, new Point(X(f), 0), new Point(X(f), h));
				string label = f >= 1000 ? (f / 1000).ToString("0") + "k" : f.ToString("0");
				FormattedText txt = new FormattedText(label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, 9, faint, dip);
				dc.DrawText(txt, new Point(Math.Min(X(f) + 1, w - txt.Width), h - txt.Height));
			}
			double step = DrawHighResGline ? 3 : 6;
			for (double db = -MaxDb; db <= MaxDb; db += step)
			{
				dc.DrawLine(db == 0 ? new Pen(faint, 2) : grid, new Point(0, Y(db)), new Point(w, Y(db)));
			}
			if (DrawQblock)
			{
				Brush block = Brushes.Orange.Clone();
				block.Opacity = 0.15;
				foreach (KeyValuePair<int, EQbandParam> b in handles)
				{
					if (b.Key < BandNumber && b.Value.Bypass != kBYPASS.BYPASS_ON)
					{
						// Bandwidth in octaves of a band of this Q.
						double oct = 2 / Math.Log(2) * Math.Asinh(1 / (2 * b.Value.Q));
						double x1 = X(b.Value.Freq * Math.Pow(2, -oct / 2));
						double x2 = X(b.Value.Freq * Math.Pow(2, oct / 2));
						dc.DrawRectangle(block, null, new Rect(x1, 0, Math.Max(0, x2 - x1), h));
					}
				}
			}
			if (curve.Length == CurveFreq.Length)
			{
				StreamGeometry g = new StreamGeometry();
				using (StreamGeometryContext ctx = g.Open())
				{
					ctx.BeginFigure(new Point(X(CurveFreq[0]), Y(curve[0])), false, false);
					for (int i = 1; i < curve.Length; i++)
					{
						ctx.LineTo(new Point(X(CurveFreq[i]), Y(curve[i])), true, false);
					}
				}
				g.Freeze();
				dc.DrawGeometry(null, new Pen(Brushes.DeepSkyBlue, 2), g);
			}
			foreach (KeyValuePair<int, EQbandParam> b in handles)
			{
				if (!Shown(b.Key))
				{
					continue;
				}
				bool on = b.Value.Bypass != kBYPASS.BYPASS_ON;
				dc.DrawEllipse(on ? Brushes.Orange : null, new Pen(Brushes.Orange, 1.5), HandlePoint(b.Key, b.Value), 6, 6);
				string label = b.Key == (int)tag_OutXover.XOVER_2P2_FREQUENCY ? "H" : b.Key == (int)tag_OutXover.XOVER_2P4_FREQUENCY ? "L" : (b.Key + 1).ToString();
				FormattedText txt = new FormattedText(label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, 9, on ? Brushes.Black : Brushes.Orange, dip);
				Point c = HandlePoint(b.Key, b.Value);
				dc.DrawText(txt, new Point(c.X - txt.Width / 2, c.Y - txt.Height / 2));
			}
		}
		#endregion
	}
}
