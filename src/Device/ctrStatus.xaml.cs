using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Protection lamps of one amplifier channel: clip, protection and temperature, lit while
    /// the device reports a value other than 0.
    /// </summary>
    public partial class ctrStatus : UserControl
    {
        #region PROPERTY
        private byte clipData;
        private byte protData;
        private byte tempData;

        public byte clip
        {
            get { return clipData; }
            set { clipData = value; Lamp(ledClip, value, Brushes.Red); }
        }
        public byte prot
        {
            get { return protData; }
            set { protData = value; Lamp(ledProt, value, Brushes.Red); }
        }
        public byte temp
        {
            get { return tempData; }
            set { tempData = value; Lamp(ledTemp, value, Brushes.Orange); }
        }
        #endregion

        public ctrStatus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lights the lamp in on, or gives it back the unlit fill of its style.
        /// </summary>
        private static void Lamp(Ellipse led, byte value, Brush on)
        {
            if (value != 0)
            {
                led.Fill = on;
            }
            else
            {
                led.ClearValue(Shape.FillProperty);
            }
        }
    }
}
