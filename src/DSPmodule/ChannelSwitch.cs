using System.Windows;
using System.Windows.Controls;
using DSP.Controls.Themes;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// A button for a two-state setting of one input or output channel (by the header's side),
    /// in the device or group store: MuteModule and PhaseModule. A press switches the channel
    /// and its linked channels, then shows the stored state again; the theme gives the button
    /// the look and text of its Tag.
    /// </summary>
    public abstract class ChannelSwitch : UserControl
    {
        #region PROPERTY
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        protected tag_module_header modData;
        protected Button cmdSwitch = new Button();
        /// <summary>
        /// Linked channels, handed on with the change event.
        /// </summary>
        public int[] chLink = new int[0];

        protected bool isInput
        {
            get { return modData.IOside == IOside.Input; }
        }
        #endregion

        protected ChannelSwitch()
        {
            Content = cmdSwitch;
            cmdSwitch.Click += cmdSwitch_Click;
        }

        public void InitialModule(tag_module_header hdr)
        {
            modData = hdr;
            ThemeChange();
            UpdateData(ManageDSP.GetChannelLink(hdr));
        }

        public void ThemeChange()
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }

        public void UpdateData(int[] link)
        {
            chLink = link;
            ShowState();
        }

        /// <summary>
        /// Sets the button's Tag from the store.
        /// </summary>
        protected abstract void ShowState();

        /// <summary>
        /// Switches the setting through ManageDSP and raises the change event.
        /// </summary>
        protected abstract void Switch();

        private void cmdSwitch_Click(object sender, RoutedEventArgs e)
        {
            Switch();
            ShowState();
        }
    }
}
