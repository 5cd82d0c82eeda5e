using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DSPcore.lib;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Generates FIR coefficients: a low-pass or high-pass of the frequency and tap count chosen
    /// (FilterMath.WindowedSinc). Generate draws them and raises evnDataChange with them.
    /// </summary>
    public partial class FIRgen : UserControl
    {
        public delegate void FIRdataChange(double[] coef);
        public event FIRdataChange evnDataChange;

        private static readonly int[] Taps = new int[] { 64, 128, 256, 512 };

        public FIRgen()
        {
            InitializeComponent();
            cboType.Items.Add("Low pass");
            cboType.Items.Add("High pass");
            cboType.SelectedIndex = 0;
            foreach (int t in Taps)
            {
                cboTaps.Items.Add(t.ToString());
            }
            cboTaps.SelectedIndex = Taps.Length - 1;
        }

        /// <summary>
        /// A frequency outside 20 Hz to 20 kHz is taken at the nearer end; text that is no number
        /// generates nothing.
        /// </summary>
        private void cmdGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (!double.TryParse(txtFreq.Text, out double freq))
            {
                return;
            }
            double[] table = FFTConstaint.FreqTable;
            freq = Math.Max(table[0], Math.Min(table[table.Length - 1], freq));
            txtFreq.Text = freq.ToString();
            double[] coef = FilterMath.WindowedSinc(cboType.SelectedIndex == 1, freq, Taps[cboTaps.SelectedIndex]);
            PointCollection pts = new PointCollection(coef.Length);
            for (int n = 0; n < coef.Length; n++)
            {
                pts.Add(new Point(n, -coef[n]));
            }
            plCoef.Points = pts;
            evnDataChange?.Invoke(coef);
        }
    }
}
