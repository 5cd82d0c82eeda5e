/*
 * Shows and sets the gain of one input or output channel, on a single device or on a device group.
 * The gain is stored as a short in hundredths of a dB in the shared device arrays, and the module
 * header picks which entry. InitialModule must run first: it sets the header, applies the theme
 * and language, loads the channel's link list and shows the gain. A slider move writes the new
 * gain to the channel and to every linked channel. It then sends the gain through GAIN_SEND and
 * raises evnGainChange.
 */
using DSP.Controls.Themes;
using DSPcore.lib;
using System.Windows;
using static DSPcore.lib.DSPdata;
using static DSPcore.lib.kStruct;
using static DSP.Controls.DSPmodule.GainSliderModule;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// GainSliderModule.xaml 的互動邏輯
    /// </summary>
    public partial class GainSliderModule : System.Windows.Controls.UserControl
    {
        #region PROPERTY
        /// <summary>
        /// The CLR setter also refreshes the header text. The callback routes values set through
        /// bindings or styles via that setter, because those bypass the CLR wrapper.
        /// </summary>
        static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(Language), typeof(GainSliderModule), new FrameworkPropertyMetadata(kStruct.Language.English, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLangChange)));
        public Language Lang
        {
            get { return (Language)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); UpdateLang(); }
        }
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderModule ctr = obj as GainSliderModule;
            if (ctr != null)
            {
                ctr.Lang = (Language)args.NewValue;
            }
        }
        private void UpdateLang()
        {
            if (Lang == kStruct.Language.Thai)
            {
                txtHeaderGain.Text = "ความดัง";
            }
            else
            {
                txtHeaderGain.Text = "Gain";
            }
        }
        /// <summary>
        /// Values are in hundredths of a dB, so -650 means -6.50 dB. A GroupID above 0 selects the
        /// group array by GroupID; otherwise arrDevice is indexed by DeviceID. Input channels use
        /// the field gain and outputs use Gain.
        /// </summary>
        short Gain
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.Input)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain;
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain;
                }
                else
                {
                    if (modData.IOside == IOside.Input)
                        return arrDevice[modData.DeviceID].InputData[modData.chindex].gain;
                    return arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain;
                }
            }
            // The value goes to chindex and then to each index in chLink, on the same side of the
            // same device or group. chLink must already be set, by UpdateData or UpdateLink.
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.Input)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain = value;
                }
                else
                {
                    if (modData.IOside == IOside.Input)
                        arrDevice[modData.DeviceID].InputData[modData.chindex].gain = value;
                    else
                        arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain = value;
                }

                //update linked
                if (chLink.Length != 0)
                for (int n = 0; n < chLink.Length; n++)
                {
                    if (modData.GroupID > 0)
                    {
                        if (modData.IOside == IOside.Input)
                            ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[n]].gain = value;
                        else
                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[n]].Gain = value;
                    }
                    else
                    {
                        if (modData.IOside == IOside.Input)
                            arrDevice[modData.DeviceID].InputData[chLink[n]].gain = value;
                        else
                            arrDevice[modData.DeviceID].OutputData[chLink[n]].Gain = value;
                    }
                }
            }
        }
        public kStruct.tag_module_header modData;
        /// <summary>
        /// Indexes of the channels linked to this one. They are loaded from GetChannelLink or
        /// passed in by the caller.
        /// </summary>
        public int[] chLink;
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public event ctrDataChange evnGainChange;
        #endregion
        public GainSliderModule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the channel (its side picks InputData or OutputData), the theme and the stored
        /// gain.
        /// </summary>
        public void InitialModule(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            ThemeChange();
            UpdateData();
        }

        /// <summary>
        /// Only the merged dictionaries are replaced. Reading the language from the config
        /// refreshes the header through the Lang setter.
        /// </summary>
        public void ThemeChange()
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            Lang = pgmConfig.Lang;
        }

        /// <summary>
        /// Redraws using the link list already held.
        /// </summary>
        public void UpdateGain()
        {
            UpdateData(chLink);
        }

        /// <summary>
        /// Stores the list without redrawing.
        /// </summary>
        public void UpdateLink(int[] chli)
        {
            chLink = chli;
        }

        /// <summary>
        /// A stored -650 shows as -6.50 on the slider and as "-6.50 db" in the text. The link list
        /// is reloaded each time.
        /// </summary>
        public void UpdateData()
        {
            chLink = ManageDSP.GetChannelLink(modData);
            sldGain.dbValue = Gain / 100f;
            txtGain.Text = sldGain.dbValue.ToString("0.00 db");
        }

        public void UpdateData(int[] chli)
        {
            chLink = chli;
            sldGain.dbValue = Gain / 100f;
            txtGain.Text = sldGain.dbValue.ToString("0.00 db");
        }

        private void sldGain_evnSldChange(double sldValue, double logValue)
        {
            // Values are compared in hundredths, and the cast truncates toward zero: -6.504
            // becomes -650. A move that leaves the stored value unchanged therefore sends nothing.
            // Only logValue is used.
            if (Gain != (short)((logValue) * 100))
            {
                txtGain.Text = logValue.ToString("0.00 db");
                Gain = (short)((logValue) * 100);
                ManageDSP.GAIN_SEND(modData);
                if (evnGainChange != null)
                    evnGainChange(chLink, MODULE_TYPE.GRAPHIC_GAIN);
            }
        }
    }
}
