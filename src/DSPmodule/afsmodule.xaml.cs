/*
 * Edits one channel's AFS setting, held in shared device data, and passes changes to
 * ManageDSP.PITCH_SHIFT. modData picks the stored record: the group table when GroupID is above
 * zero, otherwise the device table, at index chindex in both. UpdateData fills the knob, the
 * percentage text and the bypass icon from that record. Knob moves update the text at once and
 * start a FloodTime timer; its tick stores the knob value and sends PITCHSHIFT_VALUES. The bypass
 * button sends PITCHSHIFT_BYPASS and then redraws its icon from the stored flag.
 */
using DSPcore.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using static DSPcore.lib.kStruct;
using dsp = DSPcore.lib;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Interaction logic for afsmodule.xaml
    /// </summary>
    public partial class AFSmodule : UserControl
    {
        public kStruct.tag_module_header modData = new();
        public int[] chLink;
        /// <summary>
        /// XAML and bindings set this value with SetValue and skip the CLR setter, so the change
        /// callback assigns it again through Lang to make UpdateLang run. Assigning the equal value
        /// raises no second callback.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(kStruct.Language), typeof(AFSmodule),
        new FrameworkPropertyMetadata(kStruct.Language.English, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onLangChange)));
        public kStruct.Language Lang
        {
            get { return (kStruct.Language)GetValue(LangProperty); }
            set 
            {
                SetValue(LangProperty, value);
                UpdateLang();
            }
        }
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            AFSmodule afsm = obj as AFSmodule;
            if (afsm is not null)
            {
                afsm.Lang = (kStruct.Language)args.NewValue;
            }
        }
        void UpdateLang()
        {
            // Any language other than Thai shows the English header.
            if (Lang == kStruct.Language.Thai)
                txtHeader.Text = "กันเสียงหอน";
            else txtHeader.Text = "AFS";
        }

        private DataStruct.tag_afs AFSdata
        {
            get
            {
                if (modData.GroupID > 0)
                    return dsp.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex];
                else
                    return dsp.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex];
            }
            set
            {
                if (modData.GroupID > 0)
                    dsp.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex] = value;
                else dsp.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex] = value;
            }
        }

        #region property

        /// <summary>
        /// Reads or writes only the val field of the selected array element, where AFSdata works on
        /// the whole record.
        /// </summary>
        private short AFSvalue
        {
            get
            {
                if (modData.GroupID > 0)
                    return dsp.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex].val;
                else
                    return dsp.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex].val;
            }
            set
            {
                if (modData.GroupID > 0)
                    dsp.ManageGroup.arrGroupDevice[modData.GroupID].AFS[modData.chindex].val = value;
                else dsp.DSPdata.arrDevice[modData.DeviceID].AFS[modData.chindex].val = value;
            }
        }

        #endregion

        System.Windows.Threading.DispatcherTimer tmrAFSvalue = new System.Windows.Threading.DispatcherTimer();

        public AFSmodule()
        {
            InitializeComponent();
            tmrAFSvalue.Tick += tmrTick;
            tmrAFSvalue.Interval = kStruct.pgmConfig.FloodTime;
            // The range -1000..1000 shows as -100.00% to 100.00%, because the text is the value
            // divided by ten; 250 shows "25.00%".
            knbValue.MaxValue = 1000;
            knbValue.MinValue = -1000;

        }
        public void UpdateData(int[] chli)
        {
            chLink = chli;

            knbValue.Value = AFSdata.val;
            double volt = knbValue.Value / 10d;
            txtValue.Text = volt.ToString("0.00") + "%";

            if (AFSdata.bypass == 0)
                cmdBypass.Tag = "eq_off_small";
            else cmdBypass.Tag = "eq_on_small";
        }

        private void knbValue_evnValueChange(int DeviceID, double Value)
        {
            var pd = AFSdata;
            if (pd.val != (short)Value)
            {
                pd.val = (short)Value;
                // Only the first change of a burst starts the timer, so many moves within one
                // FloodTime interval produce one send, using the knob value read at the tick.
                if (!tmrAFSvalue.IsEnabled)
                    tmrAFSvalue.Start();
                double volt = Value / 10d;
                txtValue.Text = volt.ToString("0.00") + "%";
            }
        }

        private void tmrTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once; it runs again only when the next knob
            // change starts it.
            tmrAFSvalue.Stop();
            AFSvalue = (short)knbValue.Value;
            ManageDSP.PITCH_SHIFT(modData, DataStruct.Pitch_ShiftCmd.PITCHSHIFT_VALUES);
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            ManageDSP.PITCH_SHIFT(modData, DataStruct.Pitch_ShiftCmd.PITCHSHIFT_BYPASS);
            // The icon is read back after the command call, so it follows the bypass value stored
            // by then; 0 shows eq_off_small.
            if (AFSdata.bypass == 0)
                cmdBypass.Tag = "eq_off_small";
            else cmdBypass.Tag = "eq_on_small";

        }
    }
}
