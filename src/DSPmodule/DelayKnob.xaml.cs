using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DSP.Controls.Themes;
using DSPcore.lib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Delay of one input or output channel (by the header's side), in the device or group
    /// store: a knob in 0.1 ms steps and a button that switches the delay on and off. Each edit
    /// is written to the channel and its linked channels and sent with ManageDSP.DELAY_SEND
    /// (after a FloodTime tick while kStruct.isFloodTime is set), then evnDelayChange or
    /// evnBypassChange is raised.
    /// </summary>
    public partial class DelayKnob : UserControl
    {
        #region PROPERTY
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public event ctrDataChange evnDelayChange;
        public event ctrDataChange evnBypassChange;
        private tag_module_header modData;
        private int[] chLink = new int[0];
        private DispatcherTimer tmrDelay = new DispatcherTimer();

        private bool isInput
        {
            get { return modData.IOside == IOside.Input; }
        }

        /// <summary>
        /// Delay record of channel ch on this module's side.
        /// </summary>
        private tag_delay Delay(int ch)
        {
            return isInput ? ManageDSP.InputStore(modData)[ch].delay : ManageDSP.OutputStore(modData)[ch].delay;
        }
        #endregion

        public DelayKnob()
        {
            InitializeComponent();
            // The store holds 1/100 ms in a ushort, so the knob ends at 655.3 ms.
            knbDelay.MaxValue = ushort.MaxValue / 10;
            tmrDelay.Interval = pgmConfig.FloodTime;
            tmrDelay.Tick += new EventHandler(tmrTick);
        }

        public void InitialModule(tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(hdr);
            ThemeChange();
            updateDelayData();
        }

        public void ThemeChange()
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }

        public void UpdateLink(int[] link)
        {
            chLink = link;
        }

        public void updateDelayData()
        {
            tag_delay d = Delay(modData.chindex);
            knbDelay.Value = d.time / 10.0;
            txtDelay.Text = (d.time / 100.0).ToString("0.00") + " ms";
            // bypass 0 means the delay is working.
            cmdBypass.Tag = d.bypass == 0 ? "delay_on" : "delay_off";
        }

        private void knbDelay_evnValueChange(int DeviceID, double Value)
        {
            ushort time = (ushort)Math.Round(Value * 10);
            Delay(modData.chindex).time = time;
            foreach (int ch in chLink)
            {
                Delay(ch).time = time;
            }
            txtDelay.Text = (time / 100.0).ToString("0.00") + " ms";
            if (isFloodTime)
            {
                if (!tmrDelay.IsEnabled)
                {
                    tmrDelay.Start();
                }
            }
            else
            {
                SendDelay();
            }
        }

        /// <summary>
        /// One send per burst of knob moves, with the time stored last.
        /// </summary>
        private void tmrTick(object sender, EventArgs e)
        {
            tmrDelay.Stop();
            SendDelay();
        }

        private void SendDelay()
        {
            ManageDSP.DELAY_SEND(modData);
            evnDelayChange?.Invoke(chLink, isInput ? MODULE_TYPE.INPUT_DELAY : MODULE_TYPE.DELAY);
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            byte bypass = (byte)(Delay(modData.chindex).bypass == 0 ? 1 : 0);
            Delay(modData.chindex).bypass = bypass;
            foreach (int ch in chLink)
            {
                Delay(ch).bypass = bypass;
            }
            ManageDSP.DELAY_SEND(modData);
            updateDelayData();
            evnBypassChange?.Invoke(chLink, isInput ? MODULE_TYPE.INPUT_DELAY_BYP : MODULE_TYPE.DELAY_SW);
        }
    }
}
