/*
 * Edits one channel's gain for a DSP module and pushes it to the device. The private Gain property
 * reads and writes the stored value in the group store when GroupID is above zero, and in the
 * single-device store otherwise. It chooses input or output data by IOside, and copies each write
 * to every channel index listed in chLink. When the slider reports a new dB value, the control
 * stores it as hundredths of a dB, sends modData through ManageDSP.GAIN_SEND and then raises
 * evnGainChange with the linked channels. Lang switches the header text between Thai and English.
 */
using DSPcore.lib;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Interaction logic for Gain12SliderModule.xaml
    /// </summary>
    public partial class Gain12SliderModule : UserControl
    {
        /// <summary>
        /// Handlers receive the linked channel indexes and the module type, which this control
        /// always sets to GAIN.
        /// </summary>
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        public event ctrDataChange? evnGainChange;
        public kStruct.tag_module_header modData;
        /// <summary>
        /// The change callback lets values set through bindings or styles, which skip the CLR
        /// setter, still refresh the header text.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(kStruct.Language), typeof(Gain12SliderModule), new FrameworkPropertyMetadata(kStruct.Language.English, FrameworkPropertyMetadataOptions.AffectsRender, onLangChange));
        public kStruct.Language Lang
        {
            get { return (kStruct.Language)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); UpdateLang(); }
        }
        /// <summary>
        /// Assigning Lang back goes through the CLR setter so UpdateLang runs; the property already
        /// holds the new value, so WPF raises no further change.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ctr = obj as Gain12SliderModule;
            if (ctr != null)
            {
                ctr.Lang = (kStruct.Language)args.NewValue;
            }
        }
        private void UpdateLang()
        {
            if (Lang == kStruct.Language.Thai)
            {
                this.txtHeaderGain.Text = "ความดัง";
                return;
            }
            this.txtHeaderGain.Text = "Gain";
        }

        /// <summary>
        /// Value is in hundredths of a dB, as written by the slider handler.
        /// </summary>
        private short Gain
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.Input)
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].gain;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Gain;
                }
                else
                {
                    if (modData.IOside == IOside.Input)
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain;
                    else
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain;
                }
            }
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
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].gain = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Gain= value;
                }
                // Linked channels get the same value in the same store and on the same side;
                // chLink starts empty, so by default only the module's own channel changes.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.Input)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].gain= value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].Gain = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.Input)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].gain= value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].Gain = value;
                        }
                    }
                }
            }
        }
        public int[] chLink = new int[] { };
        public Gain12SliderModule()
        {
            this.InitializeComponent();
        }

        private void sldGain_evnSldChange(double sldValue, double logValue)
        {
            // The cast truncates the dB value to hundredths, so -3.257 becomes -325.7 and then
            // -325. Equal values are skipped, so nothing is sent while the slider moves within the
            // same hundredth.
            if (!(Gain == (short)(logValue * 100.0)))
            {
                txtGain.Text = logValue.ToString("0.00 db");
                Gain = (short)(logValue * 100.0);
                // GAIN_SEND runs only after the store and any linked channels hold the new value.
                ManageDSP.GAIN_SEND(modData);
                if (evnGainChange != null)
                {
                    evnGainChange(chLink, kStruct.MODULE_TYPE.GAIN);
                }
            }
        }
    }
}
