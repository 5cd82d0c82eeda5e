/*
 * A WPF user control that edits the peak limiter of one output channel: threshold, hold and
 * release knobs plus a bypass button. The private peak* properties read stored values from group
 * data when GroupID is above zero, and from device data otherwise. Their setters write the same
 * value to the channel and to every channel in chLink. CreateLimit must run before anything else,
 * because it sets modData and chLink and fills the controls. Knob changes store the value, raise
 * evnDataChange and send it to the DSP, either at once or on a DispatcherTimer tick when
 * isFloodTime is true.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using static DSPcore.lib.kStruct;
using DSPcore.lib;


namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// Interaction logic for PeakLimiter.xaml
    /// </summary>
    public partial class PeakLimiter : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sets the knob ranges and wires one timer per parameter, each with interval
        /// pgmConfig.FloodTime. UpdateLang runs here before ThemeChange sets Lang, so the header
        /// follows whatever Lang holds at that moment.
        /// </summary>
        public PeakLimiter()
        {
            this.InitializeComponent();
            UpdateLang();

            // The handlers cast threshold to Int16 and hold and release to UInt16. These ranges
            // (-30..24, 0..202, 5..1000) fit those types, and no value in them is negative where
            // the type is unsigned.
            this.knbThld.MinValue = -30;
            this.knbThld.MaxValue = 24;
         
            this.knbHold.MinValue = 0;
            this.knbHold.MaxValue = 202;       

            this.knbRel.MinValue = 5;
            this.knbRel.MaxValue = 1000;     
            
            // Each tick handler stops its own timer, so a tick sends exactly one update per start.
            tmrThresh.Tick += new EventHandler(tckThresh);
            tmrHold.Tick += new EventHandler(tckHold);
            tmrRel.Tick += new EventHandler(tckRel);

            tmrThresh.Interval = pgmConfig.FloodTime;
            tmrHold.Interval = pgmConfig.FloodTime;
            tmrRel.Interval = pgmConfig.FloodTime;

            
        }

        /// <summary>
        /// Every peak* property indexes through this header: GroupID or DeviceID picks the data
        /// set, and chindex picks the channel. It must be set by CreateLimit before any property is
        /// read.
        /// </summary>
        public tag_module_header modData;
        /// <summary>
        /// Holds the extra channels that each setter also writes. It starts empty, so until
        /// CreateLimit or UpdateLimit(int[], ...) assigns it, writes reach only modData.chindex.
        /// </summary>
        public int[] chLink = new int[0];
        /// <summary>
        /// When true, bypass writes also set rms_limit.bypass, and a bypass click also sends
        /// rmsAll.
        /// </summary>
        public bool rmsLink = true;

        /// <summary>
        /// True only while UpdateLimit pushes stored values into the knobs. The knob handlers
        /// return early on it, so refreshing the display neither writes data back nor sends it to
        /// the DSP.
        /// </summary>
        public bool RESupdate=false;



        /// <summary>
        /// Raised after a knob or bypass change with chLink and the changed parameter, so an owner
        /// can refresh views of the linked channels.
        /// </summary>
        public event LimitEvent evnDataChange;

        public DSPcore.lib.kStruct.Language Lang
        {
            get { return (DSPcore.lib.kStruct.Language)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }

        /// <summary>
        /// Defaults to English. The change callback refreshes the header text.
        /// </summary>
        static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(DSPcore.lib.kStruct.Language), typeof(PeakLimiter), new FrameworkPropertyMetadata(DSPcore.lib.kStruct.Language.English, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLangChange)));
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj as PeakLimiter != null)
            {
                PeakLimiter tmp = obj as PeakLimiter;
                tmp.Lang = (DSPcore.lib.kStruct.Language)args.NewValue;
                tmp.UpdateLang();
            }
        }
        /// <summary>
        /// Language values other than English and Thai leave the header text as it was.
        /// </summary>
        private void UpdateLang()
        {
            switch (this.Lang)
            {
                case DSPcore.lib.kStruct.Language.English:
                    this.txtHeader.Text = "Peak Limiter";                    
                    break;
                case DSPcore.lib.kStruct.Language.Thai:
                    this.txtHeader.Text = "พีค ลิมิเตอร์";                    
                    break;
            }
        }

        /// <summary>
        /// Defaults to true, which means the button is visible.
        /// </summary>
        public static readonly DependencyProperty BypassButtonProperty = DependencyProperty.Register("BypassButton", typeof(Boolean), typeof(PeakLimiter), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onBypassButtonChange)));
        static void onBypassButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj as PeakLimiter != null)
            {
                PeakLimiter tmp = obj as PeakLimiter;
                // SetValue from bindings or styles skips the CLR setter. Assigning through it here
                // makes the visibility change run in that case as well.
                tmp.BypassButton = (bool)args.NewValue;
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's layout space when it is turned off.
        /// </summary>
        public bool BypassButton
        {
            get { return (bool)GetValue(BypassButtonProperty); }
            set 
            {
                SetValue(BypassButtonProperty, value);
                if (value == true)
                {
                    this.cmdBypass.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.cmdBypass.Visibility = System.Windows.Visibility.Hidden;
                }

            }
        }

        /// <summary>
        /// Takes the output channel with its linked channels, the theme and the stored values.
        /// </summary>
        public void CreateLimit(tag_module_header hdr)
        {
            modData = hdr;
            // Forced to Output before GetChannelLink, because all the data this control reads and
            // writes is under OutputData.
            modData.IOside = IOside.Output;
            chLink = ManageDSP.GetChannelLink(modData);
            // The theme step sets Lang before UpdateData fills the knobs.
            ThemeChange();
            UpdateData();
        }

        /// <summary>
        /// Shows the stored values again, for the linked channels the owner has set in chLink.
        /// </summary>
        public void UpdateData()
        {
            UpdateLimit(Limiter_Param_Type.ALL);
        }

        /// <summary>
        /// The merged dictionaries are cleared first, so only the current theme stays merged.
        /// Setting Lang runs UpdateLang through the property callback when the language differs.
        /// </summary>
        public void ThemeChange()
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            Lang = pgmConfig.Lang;
        }

        /// <summary>
        /// The new link set only changes where later setter writes go. Getters always read
        /// modData.chindex.
        /// </summary>
        public void UpdateLimit(int[] chli, DSPcore.lib.kStruct.Limiter_Param_Type limType)
        {
            chLink = chli;
            UpdateLimit(limType);
        }
        /// <summary>
        /// Copies stored values into the knobs, the text boxes and the grid. ALL and LINK refresh
        /// everything, bypass refreshes only the button tag, and each single parameter refreshes
        /// only its own controls. Types such as peakAll or rmsAll match no case, so nothing changes
        /// for them.
        /// </summary>
        public void UpdateLimit(DSPcore.lib.kStruct.Limiter_Param_Type limType)
        {
            RESupdate = true;
            switch (limType)
            {
                case Limiter_Param_Type.ALL:
                case Limiter_Param_Type.LINK:
                    knbThld.Value = peakThresh;
                    LimitGrid.ThresholdPos = peakThresh;
                    knbHold.Value = peakHold;
                    knbRel.Value = peakDecay;

                    txtThld.Text = peakThresh.ToString();
                    txtHold.Text = peakHold.ToString();
                    txtRel.Text = peakDecay.ToString();

                    // A bypass byte of 0 gives the tag "eq_off_small", and any nonzero byte gives
                    // "eq_on_small".
                    if (peakBypass == 0)
                    {
                        this.cmdBypass.Tag = "eq_off_small";

                    }
                    else
                    {
                        this.cmdBypass.Tag = "eq_on_small";
                    }

                    break;
                case DSPcore.lib.kStruct.Limiter_Param_Type.bypass:
                    if (peakBypass == 0)
                    {
                        this.cmdBypass.Tag = "eq_off_small";

                    }
                    else
                    {
                        this.cmdBypass.Tag = "eq_on_small";
                    }
                    break;

                case Limiter_Param_Type.peakThreshold:
                    knbThld.Value = peakThresh;
                    LimitGrid.ThresholdPos = peakThresh;
                    txtThld.Text = peakThresh.ToString();
                    break;
                case Limiter_Param_Type.peakHold:
                    knbHold.Value = peakHold;
                    txtHold.Text = peakHold.ToString();
                    break;
                case Limiter_Param_Type.peakDecay:
                    knbRel.Value = peakDecay;
                    txtRel.Text = peakDecay.ToString();
                    break;
            }
            RESupdate = false;

        }

        /// <summary>
        /// Shows the current knob positions in the text boxes without touching stored data or the
        /// DSP.
        /// </summary>
        public void UpdateTxt()
        {
            txtThld.Text = knbThld.Value.ToString();
            txtHold.Text = knbHold.Value.ToString();
            txtRel.Text = knbRel.Value.ToString();
        }

        #region Module data manager
        /// <summary>
        /// Reads from ManageGroup when GroupID &gt; 0 and from DSPdata otherwise, always at
        /// modData.chindex.
        /// </summary>
        private byte peakBypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass;
                }
                else
                {
                    return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass;
                }               
            }
            // The setter writes this channel and then every channel in chLink; an empty array
            // touches only this channel. With rmsLink, the RMS limiter's bypass follows each
            // write.
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass = value;
                    if (this.rmsLink)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass = value;
                    }
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass = value;
                    if (this.rmsLink)
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass = value;
                    }
                }
                
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.bypass = value;
                            if (this.rmsLink)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.bypass = value;
                            }
                        }
                        else
                        {
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.bypass = value;
                            if (this.rmsLink)
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.bypass = value;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same group-or-device pattern as peakBypass but has no RMS mirroring. The
        /// setter writes chindex first and then each channel in chLink.
        /// </summary>
        private Int16 peakThresh
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.threshold;
                }
                else
                {
                    return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.threshold;
                }                   
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.threshold = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.threshold = value;
                }

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.threshold = value;
                        }
                        else
                        {
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.threshold = value;
                        }
                        
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same pattern for the hold value: the setter writes this channel and then
        /// every linked channel.
        /// </summary>
        private UInt16 peakHold
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.hold;
                }
                else
                {
                    return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.hold;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.hold = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.hold = value;
                }


                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.hold = value;
                        }
                        else
                        {
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.hold = value;
                        }
                       
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same pattern for the decay value, which the release knob edits.
        /// </summary>
        private UInt16 peakDecay
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.decay;
                }
                else
                {
                    return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.decay;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.decay = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.decay = value;
                }


                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.decay = value;
                        }
                        else
                        {
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.decay = value;
                        }
                        
                    }
                }
            }
        }
        #endregion

        #region event
        /// <summary>
        /// Each parameter has its own timer, so throttling one parameter does not delay the others.
        /// Turning threshold and hold in the same interval still sends both.
        /// </summary>
        DispatcherTimer tmrThresh = new DispatcherTimer();
        DispatcherTimer tmrHold = new DispatcherTimer();
        DispatcherTimer tmrRel = new DispatcherTimer();

        /// <summary>
        /// The value is sent when the timer ticks, not when it started, so the send carries the
        /// latest stored threshold.
        /// </summary>
        void tckThresh(object sender, System.EventArgs e)
        {
            tmrThresh.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakThreshold);
        }
        void tckHold(object sender, System.EventArgs e)
        {
            tmrHold.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakHold);
        }
        void tckRel(object sender, System.EventArgs e)
        {
            tmrRel.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakDecay);
        }

        

        /// <summary>
        /// Ignores its arguments and reads the knob directly. The comparison happens after the
        /// cast, which truncates toward zero. For example, a knob at 3.7 becomes 3, and if 3 is
        /// already stored, nothing is written or sent.
        /// </summary>
        private void knbThld_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return;
            if (peakThresh!=(Int16)knbThld.Value)
            {
                peakThresh = (Int16)knbThld.Value;
                txtThld.Text = knbThld.Value.ToString();
                // Moves the grid's threshold marker to the new stored value.
                LimitGrid.ThresholdPos = peakThresh;
                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, DSPcore.lib.kStruct.Limiter_Param_Type.peakThreshold);
                }
                // With flood time on, the first change starts the timer. Later changes inside the
                // interval only update stored data, and the tick sends the last value. With flood
                // time off, every accepted change is sent at once.
                if (isFloodTime)
                {
                    if (tmrThresh.IsEnabled != true)
                    {
                        tmrThresh.Start();
                    }
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakThreshold);
                }
            }

        }
        /// <summary>
        /// Works like the threshold handler for hold, with a UInt16 cast and no grid update.
        /// </summary>
        private void knbHold_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return;
            if (peakHold!=(UInt16)knbHold.Value)
            {
                peakHold = (UInt16)knbHold.Value;
                txtHold.Text = knbHold.Value.ToString();
                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, DSPcore.lib.kStruct.Limiter_Param_Type.peakHold);
                }
                if (isFloodTime)
                {
                    if (tmrHold.IsEnabled != true)
                    {
                        tmrHold.Start();
                    }
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakHold);
                }
            }
        }
        /// <summary>
        /// Works like the threshold handler for release, storing it as peakDecay.
        /// </summary>
        private void knbRel_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return;
            if (peakDecay != (UInt16)knbRel.Value)
            {
                peakDecay = (UInt16)knbRel.Value;
                txtRel.Text = knbRel.Value.ToString();
                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, DSPcore.lib.kStruct.Limiter_Param_Type.peakDecay);
                }
                if (isFloodTime)
                {
                    if (tmrRel.IsEnabled != true)
                    {
                        this.tmrRel.Start();
                    }
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakDecay);
                }
            }

        }
        #endregion

        #region UI Event
        /// <summary>
        /// Flips the bypass: 0 becomes 1, and any nonzero value becomes 0. The setter applies the
        /// flip to linked channels and, with rmsLink, to the RMS bypass. The send is not throttled
        /// by any timer.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            if (peakBypass == 0)
            {
                peakBypass = 1;
            }
            else
            {
                peakBypass = 0;
            }
            // Sends the whole peak limiter block, so the DSP receives the new bypass together with
            // the other peak values.
            ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.peakAll);
            // Reads the stored value back, so the tag matches what was written.
            if (peakBypass == 0)
            {
                this.cmdBypass.Tag = "eq_off_small";

            }
            else
            {
                this.cmdBypass.Tag = "eq_on_small";
            }


            if (rmsLink == true)
            {
                // The RMS block is sent only when rmsLink is on, because only then did the setter
                // change the RMS bypass.
                ManageDSP.OUTPUT_LIMIT(modData, DSPcore.lib.kStruct.Limiter_Param_Type.rmsAll);
            }

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, DSPcore.lib.kStruct.Limiter_Param_Type.bypass);
            }
        }

#endregion

        /// <summary>
        /// The handler receives the linked channel array and the parameter type that changed.
        /// </summary>
        public delegate void LimitEvent(int[] chl, DSPcore.lib.kStruct.Limiter_Param_Type type);
    }
}
