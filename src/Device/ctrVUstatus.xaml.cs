using System;
using System.Windows;
using System.Windows.Controls;
using DSPcore.lib;

namespace DSP.Controls.Device
{
    /// <summary>
    /// One channel of the device meter: a level meter, the channel name and a mute button that
    /// raises evnMute with vuChannel.
    /// </summary>
    public partial class ctrVUstatus : UserControl
    {
        #region PROPERTY
        public delegate void muteChannel(int ch);
        public event muteChannel evnMute;
        public int vuChannel;
        private byte mute;

        public string chContent
        {
            get { return txtChannel.Text; }
            set { txtChannel.Text = value; }
        }

        /// <summary>
        /// The stored kMUTE value; an unmuted channel shows the "mute" button look.
        /// </summary>
        public byte Mute
        {
            get { return mute; }
            set
            {
                mute = value;
                cmdMute.Tag = (kMUTE)value == kMUTE.DSP_UNMUTE ? "mute" : "un_mute";
            }
        }
        #endregion

        public ctrVUstatus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Level 0 to 96 (dB above -96) on a scale even in dB.
        /// </summary>
        public void UpdateDbVU(sbyte level)
        {
            vuLevel.posvalue = level;
        }

        /// <summary>
        /// The same level on a logarithmic scale, log10(1 + 9 x share), which widens the low
        /// levels, so a quiet signal still lights lamps.
        /// </summary>
        public void UpdateLogVU(sbyte level)
        {
            double share = Math.Max(0, (int)level) / vuLevel.Maximum;
            vuLevel.posvalue = (int)Math.Round(vuLevel.Maximum * Math.Log10(1 + 9 * share));
        }

        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            evnMute?.Invoke(vuChannel);
        }
    }
}
