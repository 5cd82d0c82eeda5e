/*
 * Edits the RMS limiter of one output channel (threshold, time constant, decay and bypass) held in
 * shared output data, and passes changes to ManageDSP.OUTPUT_LIMIT. modData picks the record: the
 * group table when GroupID is above zero, otherwise the device table, at index chindex. Each
 * setter also copies its value to every channel listed in chLink. A knob change writes the new
 * value and raises evnDataChange. It then sends at once, or, when isFloodTime is set, once per
 * burst from that parameter's FloodTime timer. UpdateLimit copies stored values back into the
 * knobs and text, and sets RESupdate so the knob handlers ignore that refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DSPcore.lib;
using dsp = DSPcore.lib;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// Interaction logic for rmslimiter.xaml
    /// </summary>
    public partial class RmsLimiter : UserControl
    {
        public DSPcore.lib.kStruct.tag_module_header modData = new();
        /// <summary>
        /// Empty (nothing linked) until UpdateLimit(int[], ...) gives the linked channels.
        /// </summary>
        public int[] chLink = new int[0];

        /// <summary>
        /// Listeners receive chLink as it stands and the one parameter that changed. The knob
        /// handlers raise it after the stored value has been written.
        /// </summary>
        public delegate void LimitEvent(int[] chl, kStruct.Limiter_Param_Type type);
        public event LimitEvent evnDataChange;

        /// <summary>
        /// The callback calls UpdateLang itself, because XAML and bindings set the value with
        /// SetValue, which skips the CLR setter.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(kStruct.Language), typeof(RmsLimiter),
        new FrameworkPropertyMetadata(kStruct.Language.English, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onLangChange)));
        public kStruct.Language Lang
        {
            get { return (kStruct.Language)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RmsLimiter rmslim = obj as RmsLimiter;
            if (rmslim is not null)
            {
                rmslim.Lang = (kStruct.Language)args.NewValue;
                rmslim.UpdateLang();
            }
        }
        void UpdateLang()
        {
            // Languages other than English and Thai leave the header text as it was.
            if (Lang is kStruct.Language.English)
                txtHeader.Text = "RMS Limiter";
            else if (Lang is kStruct.Language.Thai)
                txtHeader.Text = "RMS ลิมิเตอร์";
        }

        /// <summary>
        /// Defaults to true. A default never runs the change callback, so the button keeps its XAML
        /// visibility until the property is set to false. Hidden keeps the button's layout space,
        /// unlike Collapsed.
        /// </summary>
        public static readonly DependencyProperty BypassButtonProperty = DependencyProperty.Register("BypassButton", typeof(bool), typeof(RmsLimiter),
        new FrameworkPropertyMetadata (true, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onBypassButtonChange)));
        public bool BypassButton
        {
            get { return (bool)GetValue(BypassButtonProperty); }
            set 
            {
                SetValue(BypassButtonProperty, value);
                if (value)
                    cmdBypass.Visibility = Visibility.Visible;
                else cmdBypass.Visibility = Visibility.Hidden;
            }
        }
        static void onBypassButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RmsLimiter rmslim = obj as RmsLimiter;
            if (rmslim is not null)
            {
                // Routes the new value through the CLR setter, which holds the visibility switch;
                // assigning the equal value raises no second callback.
                rmslim.BypassButton = (bool)args.NewValue;
            }


        }
        //rmsBypass
        byte rmsBypass
        {
            get
            {
                // Reads only the channel at chindex; linked channels are never read.
                if (modData.GroupID > 0)
                    return dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass;
                else
                    return dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass;
            }
            // Writes the channel at chindex first, then each channel in chLink, in the same table.
            // With chindex 0 and chLink {1, 2}, channels 0, 1 and 2 all get the value. An empty
            // chLink writes only channel 0, and an index listed twice is simply written again.
            set
            {
                if (modData.GroupID > 0)
                    dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass = value;
                else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass = value;
                if (chLink.Length > 0)
                {
                    for (int ch = 0; ch < chLink.Length; ch++)
                    {
                        if (modData.GroupID > 0)
                            dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[ch]].rms_limit.bypass = value;
                        else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[ch]].rms_limit.bypass = value;

                    }
                }
            }
        }

        //rmsThresh
        short rmsThresh
        {
            get
            {
                if (modData.GroupID > 0)
                    return dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.threshold;
                else
                    return dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.threshold;
            }
            // Same write-then-mirror order as rmsBypass, applied to the threshold.
            set
            {
                if (modData.GroupID > 0)
                    dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.threshold = value;
                else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.threshold = value;
                if (chLink.Length > 0)
                {
                    for (int ch = 0; ch < chLink.Length; ch++)
                    {
                        if (modData.GroupID > 0)
                            dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[ch]].rms_limit.threshold = value;
                        else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[ch]].rms_limit.threshold = value;

                    }
                }
            }
        }

        //rmsTC
        ushort rmsTC
        {
            get
            {
                if (modData.GroupID > 0)
                    return dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.rms_tc;
                else
                    return dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.rms_tc;
            }
            // Mirrored to every chLink channel in the same way as the other limiter settings.
            set
            {
                if (modData.GroupID > 0)
                    dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.rms_tc = value;
                else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.rms_tc = value;
                if (chLink.Length > 0)
                {
                    for (int ch = 0; ch < chLink.Length; ch++)
                    {
                        if (modData.GroupID > 0)
                            dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[ch]].rms_limit.rms_tc = value;
                        else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[ch]].rms_limit.rms_tc = value;

                    }
                }
            }
        }

        //rmsDecay
        ushort rmsDecay
        {
            get
            {
                if (modData.GroupID > 0)
                    return dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.decay;
                else
                    return dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.decay;
            }
            // Same mirroring for the decay value.
            set
            {
                if (modData.GroupID > 0)
                    dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.decay = value;
                else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.decay = value;
                if (chLink.Length > 0)
                {
                    for (int ch = 0; ch < chLink.Length; ch++)
                    {
                        if (modData.GroupID > 0)
                            dsp.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[ch]].rms_limit.decay = value;
                        else dsp.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[ch]].rms_limit.decay = value;

                    }
                }
            }
        }
        /// <summary>
        /// One timer per parameter, so a burst on one knob neither delays nor absorbs the send for
        /// another.
        /// </summary>
        DispatcherTimer tmrThresh = new DispatcherTimer();
        DispatcherTimer tmrTC = new DispatcherTimer();
        DispatcherTimer tmrDecay = new DispatcherTimer();

        public RmsLimiter()
        {
            InitializeComponent();
            // The default English never raises the change callback, so the header text is set here
            // once.
            UpdateLang();

            // Knob ranges are threshold -30 to 24, time constant 1 to 500 and decay 5 to 23. The
            // handlers truncate knob values when storing them: 12.7 becomes 12, and -3.5 becomes
            // -3.
            knbThld.MinValue = -30;
            knbThld.MaxValue = 24;
            knbTC.MinValue = 1;
            knbTC.MaxValue = 500;
            knbDecay.MinValue = 5;
            knbDecay.MaxValue = 23;

            tmrThresh.Tick += SendThresh;
            tmrTC.Tick += SendTC;
            tmrDecay.Tick += SendDecay;
            tmrThresh.Interval = kStruct.pgmConfig.FloodTime;
            tmrTC.Interval = kStruct.pgmConfig.FloodTime;
            tmrDecay.Interval = kStruct.pgmConfig.FloodTime;
        }
        /// <summary>
        /// True only while UpdateLimit runs; the knob handlers return at once while it is set.
        /// </summary>
        public bool RESupdate = false;
        /// <summary>
        /// Replaces the linked channel list before refreshing, so later writes mirror to these
        /// channels.
        /// </summary>
        public void UpdateLimit(int[] chli, kStruct.Limiter_Param_Type limType)
        {
            chLink = chli;
            UpdateLimit(limType);
        }
        public void UpdateLimit(kStruct.Limiter_Param_Type limType)
        {
            RESupdate = true;
            // bypass and ALL refresh every control, and enable refreshes only the bypass icon.
            // Each remaining listed case refreshes one knob and its text; any other value changes
            // nothing.
            switch (limType)
            {
                case kStruct.Limiter_Param_Type.bypass:
                case kStruct.Limiter_Param_Type.ALL:

                    knbThld.Value = rmsThresh;
                    knbTC.Value = rmsTC;
                    knbDecay.Value = rmsDecay;
                    txtThld.Text = knbThld.Value.ToString();
                    txtHold.Text = rmsTC.ToString();
                    txtRel.Text = rmsDecay.ToString();
                    if (rmsBypass == 0)
                        cmdBypass.Tag = "eq_off_small";
                    else cmdBypass.Tag = "eq_on_small";
                    break;
                case kStruct.Limiter_Param_Type.enable:
                    if (rmsBypass == 0)
                        cmdBypass.Tag = "eq_off_small";
                    else cmdBypass.Tag = "eq_on_small";
                    break;
                case kStruct.Limiter_Param_Type.Threshold:
                    knbThld.Value = rmsThresh;
                    txtThld.Text = rmsThresh.ToString();
                    break;
                case kStruct.Limiter_Param_Type.time_constant:
                    knbTC.Value = rmsTC;
                    txtHold.Text = rmsTC.ToString();
                    break;
                case kStruct.Limiter_Param_Type.decay:
                    knbDecay.Value = rmsDecay;
                    txtRel.Text = rmsDecay.ToString();
                    break;
            }
            RESupdate = false;
        }

        
        /// <summary>
        /// Stopping first makes each burst send once. Only modData and the parameter type are
        /// passed, and the knob handler has already stored the latest value before starting the
        /// timer.
        /// </summary>
        private void SendThresh(object sender, EventArgs e)
        {
            tmrThresh.Stop();

            ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.Threshold);

        }
        private void SendTC(object sender, EventArgs e)
        {
            tmrTC.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.time_constant);
        }
        private void SendDecay(object sender, EventArgs e)
        {
            tmrDecay.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.decay);
        }
        

        private void knbThld_evnValueChange(int DeviceID, double Value)
        {
            // Skips events raised while UpdateLimit fills the knob, so a refresh is not written
            // back, announced or sent.
            if (RESupdate) return;
            // Compares the truncated knob value, so moves that keep the same whole number store,
            // announce and send nothing.
            if (rmsThresh != (short)knbThld.Value)
            {
                rmsThresh = (short)knbThld.Value;
                txtThld.Text = knbThld.Value.ToString();
                if (evnDataChange is not null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold);
                // With isFloodTime set, only the first change of a burst starts the timer and the
                // tick sends once; without it, every change sends at once.
                if (kStruct.isFloodTime)
                {
                    if (!tmrThresh.IsEnabled)
                        tmrThresh.Start();
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.Threshold);
                }
            }
        }

        private void knbTC_evnValueChange(int DeviceID, double Value)
        {
            // Same guard, compare, notify and send steps as the threshold knob, applied to the
            // time constant.
            if (RESupdate) return;
            if (rmsTC != (ushort)knbTC.Value)
            {
                rmsTC = (ushort)knbTC.Value;
                txtHold.Text = knbTC.Value.ToString();
                if (evnDataChange is not null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.time_constant);

                
                if (kStruct.isFloodTime)
                {
                    if (!tmrTC.IsEnabled)
                        tmrTC.Start();
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.time_constant);
                }

            }
        }

        private void knbDecay_evnValueChange(int DeviceID, double Value)
        {
            // Same guard, compare, notify and send steps as the threshold knob, applied to the
            // decay.
            if (RESupdate) return;

            if (rmsDecay != (ushort)knbDecay.Value)
            {
                rmsDecay = (ushort)knbDecay.Value;
                txtRel.Text = knbDecay.Value.ToString();
                if (evnDataChange is not null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.decay);
                if (kStruct.isFloodTime)
                {
                    if (!tmrDecay.IsEnabled)
                        tmrDecay.Start();
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.decay);
                }
            }
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // The enable command goes out first. The icon is then read back from the stored bypass
            // value, where 0 shows eq_off_small, and only after that are listeners told.
            ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.enable);
            if (rmsBypass == 0)
                cmdBypass.Tag = "eq_off_small";
            else cmdBypass.Tag = "eq_on_small";

            if (evnDataChange is not null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.enable);
        }
    }
}
