using System.Windows;
using System.Windows.Controls;
using DSP.Controls.Themes;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.HeadAmp
{
    /// <summary>
    /// The head-amp strip of an input: name, level meter, gain slider with its value and the mute
    /// button; Phase adds the polarity button, incButton the - and + buttons that step the gain
    /// by kStruct.dbScrollStep. The gain is written to the input and its linked inputs and sent
    /// at once; mute and polarity go through their modules. The meter shows the head-amp level,
    /// or the input's level after its gain on models that only meter that, and is hidden for a
    /// group.
    /// </summary>
    public partial class HActrl : UserControl
    {
        private tag_module_header moddata;
        private tag_GainData gain;
        private bool meterHA;

        public HActrl(tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
            moddata.IOside = IOside.Input;
            gain = new tag_GainData(moddata);
            sldGain.MinDBvalue = gain.MinGain;
            sldGain.MaxDBvalue = gain.MaxGain;
            Device_Model model = DSPdata.GETmodelData(moddata);
            meterHA = model.Input_VU > 0;
            bool meter = moddata.GroupID == 0 && (model.Input_VU > 0 || model.Input_VU_afl > 0);
            ctrVU.Visibility = meter ? Visibility.Visible : Visibility.Collapsed;
            ctrPhase.InitialModule(moddata);
            ctrMute.InitialModule(moddata);
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            UpdateData();
        }

        public bool Phase
        {
            get { return ctrPhase.Visibility == Visibility.Visible; }
            set { ctrPhase.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool incButton
        {
            get { return grdInc.Visibility == Visibility.Visible; }
            set { grdInc.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void UpdateData()
        {
            txtName.Text = DSPdata.GetCHName(moddata.DeviceID, moddata.chindex, IOside.Input);
            ShowGain();
            ctrPhase.UpdateData(gain.chLink);
            ctrMute.UpdateData(gain.chLink);
        }

        /// <summary>
        /// UpdateVUmeter reads the meter; the input commands refresh their part, ALL and
        /// INPUT_STRIP everything, THEME the look.
        /// </summary>
        public void UpdateData(MODULE_TYPE mod)
        {
            switch (mod)
            {
                case MODULE_TYPE.UpdateVUmeter:
                    if (ctrVU.Visibility == Visibility.Visible)
                    {
                        DSPdata.tag_level lv = DSPdata.arrDevice[moddata.DeviceID].DSPlevel;
                        ctrVU.posvalue = (meterHA ? lv.HAlevel : lv.INPUT_AFLlevel)[moddata.chindex];
                    }
                    break;
                case MODULE_TYPE.INPUT_GAIN:
                case MODULE_TYPE.GAIN:
                    ShowGain();
                    break;
                case MODULE_TYPE.INPUT_MUTE:
                    ctrMute.UpdateData(gain.chLink);
                    break;
                case MODULE_TYPE.INPUT_PHASE:
                    ctrPhase.UpdateData(gain.chLink);
                    break;
                case MODULE_TYPE.INPUT_NAME:
                    txtName.Text = DSPdata.GetCHName(moddata.DeviceID, moddata.chindex, IOside.Input);
                    break;
                case MODULE_TYPE.ALL:
                case MODULE_TYPE.INPUT_STRIP:
                    UpdateData();
                    break;
                case MODULE_TYPE.THEME:
                    Resources.MergedDictionaries.Clear();
                    Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
                    ctrPhase.ThemeChange();
                    ctrMute.ThemeChange();
                    break;
            }
        }

        private void ShowGain()
        {
            sldGain.dbValue = gain.Gain_db;
            txtGain.Text = gain.Gain_str_short + " dB";
        }

        private void sldGain_evnValueChange(double dbValue)
        {
            gain.Gain_db = dbValue;
            gain.SendCurrentGain();
            txtGain.Text = gain.Gain_str_short + " dB";
        }

        private void cmdInc_Click(object sender, RoutedEventArgs e)
        {
            gain.INCgain();
            gain.SendCurrentGain();
            ShowGain();
        }

        private void cmdDec_Click(object sender, RoutedEventArgs e)
        {
            gain.DECgain();
            gain.SendCurrentGain();
            ShowGain();
        }
    }
}
