using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DSP.Controls.Device
{
    /// <summary>
    /// One GPIO row of the device meter: the GPI lamp and the GPO lamp with their names. A
    /// press on the GPO raises evnGPO with GPIONUM and the GPO value shown.
    /// </summary>
    public partial class ctrGPIO : UserControl
    {
        #region PROPERTY
        public delegate void GPOtrig(int gpoNum, byte data);
        public event GPOtrig evnGPO;
        public int GPIONUM;
        private byte gpi;
        private byte gpo;
        private static readonly Brush Off = new SolidColorBrush(Color.FromRgb(0x30, 0x30, 0x30));

        public string gpiName
        {
            get { return txtGPI.Text; }
            set { txtGPI.Text = value; }
        }
        public string gpoName
        {
            get { return txtGPO.Text; }
            set { txtGPO.Text = value; }
        }
        /// <summary>
        /// Any value other than 0 lights the lamp.
        /// </summary>
        public byte gpiData
        {
            get { return gpi; }
            set { gpi = value; ledGPI.Fill = value != 0 ? Brushes.LimeGreen : Off; }
        }
        public byte gpoData
        {
            get { return gpo; }
            set { gpo = value; ledGPO.Fill = value != 0 ? Brushes.LimeGreen : Off; }
        }
        #endregion

        public ctrGPIO()
        {
            InitializeComponent();
        }

        private void cmdGPO_Click(object sender, RoutedEventArgs e)
        {
            evnGPO?.Invoke(GPIONUM, gpo);
        }
    }
}
