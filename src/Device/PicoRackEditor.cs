/*
 * Edits one output channel of a DSP device or device group in a WPF view. CreateChannel must run
 * first: it stores the module header, resolves the linked channel set, and builds only the EQ,
 * GEQ, delay, limiter and FIR pieces that the device model reports. It also builds the input
 * source and link button rows from the port counts. User edits come back through the sub-control
 * handlers, which call ManageDSP to change the data and then raise evnDataChange, evnEQchange or
 * evnTools with the current chLink. Data reported by the device enters through the UpdateData
 * overloads, which dispatch by module type to the narrower Update methods. The private accessors
 * decide on every read, from GroupID, whether group or single-device storage is used.
 */
using DSP.Controls.CustomControl;
using DSP.Controls.Dynamics;
using DSP.Controls.EQ;
using DSPcore.lib;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static DSPcore.lib.kStruct;
using DSP.Controls.DSPmodule;
using System.Windows.Threading;
using System.Diagnostics;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Interaction logic for PicoRackEditor.xaml
    /// </summary>
    public partial class PicoRackEditor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged for the bindings. Every call in this class passes nameof
        /// explicitly, because the b-prefixed auto-properties do not notify when they are set.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string
propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Header of the channel being edited, stored by CreateChannel with IOside set to Output.
        /// GroupID, DeviceID and chindex in it select where every accessor reads, and every
        /// ManageDSP call here is given this header.
        /// </summary>
        kStruct.tag_module_header moddata;
        /// <summary>
        /// Indices of the channels linked to this one, from ManageDSP.GetChannelLink. It is
        /// replaced by UpdateLINK and sent with the outgoing events; SendGain and PeaklimitChange
        /// send nothing while it is empty.
        /// </summary>
        public int[] chLink;
        DSPcore.lib.Matrix_DATA outputMTX;
        DSPcore.lib.Device_Source_DATA sourceDATA;
        /// <summary>
        /// Output port count halved with integer division, so 8 outputs give 4 and 5 outputs give
        /// 2. It sets the number of pair link buttons and the largest link value kept by
        /// CreateChannel.
        /// </summary>
        int HalfOutputNum;
        int InputNum;
        int OutputNum;
        /// <summary>
        /// Combined limiter bypass state written by CheckLimitBypass. UpdateVU drives the limiter
        /// meter only while this is BYPASS_OFF.
        /// </summary>
        kBYPASS LimitBypass = new();
        public bool isFocus;
        /// <summary>
        /// Gain is not sent on each change: evnGainChange starts this timer, and SendGain stops it
        /// on its tick, so a burst of changes ends in one send after FloodTime.
        /// </summary>
        private DispatcherTimer tmrGain = new DispatcherTimer();
        GraphLimiter blkLimitRMS;
        GraphLimiter blkLimitPeak;
        bool blkRMSVU;
        bool blkPeakVU;
        ChannelEQknob8 ctrEQ;
        ChannelGEQ ctrGEQ;
        DelayKnob chDelay;
        PeakLimiter blkLimit;
        FIRmodule BlockFIR;

        /// <summary>
        /// Raised after an EQ band, GEQ section or crossover edit, with chLink, the band or section
        /// number and the command.
        /// </summary>
        public event PicoRackEditor.ctrEQdataChange evnEQchange;
        public delegate void ctrEQdataChange(int[] link, int Band, kStruct.EQ_CMD paraChange);
        public event PicoRackEditor.CtrFileSaveLoad evnSave;
        public event PicoRackEditor.CtrFileSaveLoad evnLoad;
        public delegate void CtrFileSaveLoad(kStruct.tag_module_header hdr);
        public event PicoRackEditor.EQfile evnEQfile;
        public delegate void EQfile(kStruct.tag_module_header hdr, kStruct.EQ_CMD cmd);
        /// <summary>
        /// Main notification to the host, with a channel index list and the module type, after
        /// gain, limiter, delay, phase, mute, matrix, link, FIR or channel load changes.
        /// </summary>
        public event PicoRackEditor.ctrDataChange evnDataChange;
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);


        /// <summary>
        /// A GroupID above zero means the channel belongs to a group, so the group's model is read;
        /// otherwise the single device's model is. It is read again on each access, so it always
        /// follows the current arrays.
        /// </summary>
        private kStruct.Device_Model DeviceModel
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[moddata.GroupID].ModelData;
                }
                else
                {
                    return DSPdata.arrDevice[moddata.DeviceID].ModelData;
                }
            }
        }
        /// <summary>
        /// Stored link number of this output. 0 means unlinked and n means pair button n (1-based)
        /// is active, as UpdateLINK and OutputLink_Click interpret it.
        /// </summary>
        private byte LinkData
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].Link;
                }
                else
                {
                    return DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].Link;
                }

            }
        }
        /// <summary>
        /// Group channels keep the name as a char array that trimChartoString turns into a string;
        /// single devices keep a ready string in arrDetail.
        /// </summary>
        private string chName
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].name));
                }
                else
                {
                    return DSPdata.arrDetail[moddata.DeviceID].Output_name[moddata.chindex].Name_String;
                }
            }
        }
        /// <summary>
        /// Raw FIR bypass byte; UpdateFIRbypass treats 0 as off and any other value as on.
        /// </summary>
        private byte FIRbypass
        {
            get
            {
                if (moddata.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].FirBypass;
                }
                else
                {
                    return DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].FirBypass;
                }
            }
        }
        /// <summary>
        /// Caption strings set by UpdateLang; their setters do not notify, so UpdateLang raises
        /// PropertyChanged for them.
        /// </summary>
        public string bInputSourceStr { get; set; }
        public string bLinkStr { get; set; }
        /// <summary>
        /// Chooses Thai or English captions from pgmConfig.Lang and builds the channel label, then
        /// notifies the bindings. It reads DeviceModel, so it can only run after CreateChannel has
        /// stored moddata; it runs at the end of CreateChannel, from ThemeChange and on full
        /// refreshes.
        /// </summary>
        void UpdateLang()
        {
            if (kStruct.pgmConfig.Lang == kStruct.Language.Thai)
            {
                bInputSourceStr = "ต้นทางช่องสัญญาณ";
                bLinkStr = "เชื่อมช่อง";

                if (DeviceModel.StereoLinkOutput > 0)
                {
                    // With stereo-linked outputs, even channels are labelled L and odd ones R.
                    // Otherwise the label is the 1-based number, so chindex 3 gives "CH 4".
                    if (moddata.chindex % 2 == 0)
                    {
                        bCHlabel = "ช่อง L";
                    }
                    else
                        bCHlabel = "ช่อง R";
                }
                else
                {
                    bCHlabel = "ช่อง " + (moddata.chindex + 1).ToString();
                }


            }
            else
            {
                bInputSourceStr = "INPUT SOURCE";
                bLinkStr = "LINK";
                if (DeviceModel.StereoLinkOutput > 0)
                {
                    if (moddata.chindex % 2 == 0)
                    {
                        bCHlabel = "CH L";
                    }
                    else
                        bCHlabel = "CH R";
                }
                else
                {
                    bCHlabel = "CH " + (moddata.chindex + 1).ToString();
                }
            }

            OnPropertyChanged(nameof(bInputSourceStr));
            OnPropertyChanged(nameof(bLinkStr));
            OnPropertyChanged(nameof(bCHlabel));
        }
        /// <summary>
        /// Binds the XAML to this instance and wires the gain debounce timer with
        /// pgmConfig.FloodTime as its interval. For the Phantom_Power OEM it also replaces the save
        /// and load button tags. Nothing channel-specific exists until CreateChannel runs.
        /// </summary>
        public PicoRackEditor()
        {
            InitializeComponent();
            this.DataContext = this;
            tmrGain.Tick += new EventHandler(SendGain);
            tmrGain.Interval = kStruct.pgmConfig.FloodTime;

            if (kStruct.OEMid == OEMname.Phantom_Power)
            {
                cmdSave.Tag = "phantom_save";
                cmdLoad.Tag = "phantom_load";
            }
        }
        /// <summary>
        /// Initial default property
        /// </summary>
        /// 
        public bool bShowFIR { get; set; } = false;
        /// <summary>
        /// Binding flags for the view. None of them notify on set, so the code that changes them
        /// must call OnPropertyChanged, as CreateChannel does in one batch at its end.
        /// </summary>
        public bool bShowLimiter { get; set; } = false;
        public bool bShowVU { get; set; } = false;
        public bool bShowCHname { get; set; }
        public bool bSaveLoadButton { get; set; } = true;
        public bool bShowSourceSelect { get; set; } = false;
        public bool bShowLink { get; set; } = false;
        public bool bShowSingleLink { get; set; } = false;
        public bool bShowMultiLink { get; set; } = false;
        public bool bVU { get; set; } = false;
        /// <summary>
        /// Channel caption, written only by UpdateLang.
        /// </summary>
        public string bCHlabel { get; set; }
        public bool borLimit { get; set; }
        public bool bPresetMask { get; set; }
        public bool bFIRbutton { get; set; } = false;
        /// <summary>
        /// Tag string for the FIR button, "fir_off" or "fir_on", set by UpdateFIRbypass from the
        /// stored FIR bypass byte.
        /// </summary>
        public string bFIRbypass { get; set; } = "fir_off";
        /// <summary>
        /// Tag for the single link toggle: "delay_on" when LinkData is 1 and "delay_off" otherwise.
        /// </summary>
        public string bSingleLinkTag { get; set; }

        /// <summary>
        /// Empty at first, so UpdateMatrix and UpdateLINK loop over nothing when no buttons are
        /// built; CreateChannel grows them with Array.Resize to the needed count.
        /// </summary>
        private Button[] cmdInputSource = new Button[0];
        private Button[] cmdOutputLink = new Button[0];

        /// <summary>
        /// Builds the editor for one output channel. It stores the header, resolves chLink before
        /// any child needs it, and adds EQ, GEQ, delay, matrix or source data and the limiter only
        /// where the model reports them. It then sizes the source and link button rows from the
        /// port counts, sets captions and FIR flags, notifies the bindings and loads the theme.
        /// Only the two button stacks are cleared here, so each call adds its sub-controls again.
        /// </summary>
        public void CreateChannel(kStruct.tag_module_header hdr)
        {
            moddata = hdr;
            // The editor always works on an output, whatever side the caller's header names.
            moddata.IOside = IOside.Output;
            chLink = ManageDSP.GetChannelLink(moddata);

            // The VU meter is shown only for a single device; UpdateVU also returns early for
            // groups.
            if (moddata.GroupID == 0)
            {
                bVU = true;
                OnPropertyChanged(nameof(bVU));
            }


            xovHPF.chLink = chLink;
            xovLPF.chLink = chLink;

            xovHPF.CreateXover(moddata);
            xovLPF.CreateXover(moddata);

            if (DeviceModel.Output_EQ > 0)
            {
                // The parametric EQ also carries the high- and low-pass filters. Its crossover
                // edits come back through evnChangeXoverValue and evnChangeEQlink to refresh
                // xovHPF and xovLPF.
                ctrEQ = new ChannelEQknob8();
                ctrEQ.HPF = true;
                ctrEQ.LPF = true;
                ctrEQ.TypeFilter = true;
                ctrEQ.EvnChangeEQvalue += ctrEQ_EvnChangeEQvalue;
                ctrEQ.evnChangeXoverValue += ctrEQ_evnChangeXoverValue;
                ctrEQ.evnChangeEQlink += ctrEQ_evnChangeEQlink;
                ctrEQ.evnTools += ctrEQ_evnTools;
                // The final TypeFilter value is true only for PICO_RACK_D; this check replaces the
                // value assigned a few lines above.
                if (DeviceModel.DeviceTYPE == Device_TYPE.PICO_RACK_D)
                {
                    ctrEQ.TypeFilter = true;
                }
                else
                {
                    ctrEQ.TypeFilter = false;
                }
                ctrEQ.CreateEQ(moddata);
                grdEQ.Children.Add(ctrEQ);
            }

            if (DeviceModel.Output_GEQ > 0)
            {
                // The GEQ uses the same tools handler as the EQ; its section edits go to
                // ctrGEQ_evnSectionValueChanged.
                ctrGEQ = new ChannelGEQ(moddata, true);
                ctrGEQ.evnTools += ctrEQ_evnTools;
                ctrGEQ.evnSectionValueChanged += ctrGEQ_evnSectionValueChanged;
                grdEQ.Children.Add(ctrGEQ);
            }

            if (DeviceModel.Output_Delay > 0)
            {
                chDelay = new DelayKnob();

                // Delay value and bypass edits are reported to the host as DELAY and DELAY_SW.
                chDelay.evnDelayChange += chDelay_evnDelayChange;
                chDelay.evnBypassChange += chDelay_evnBypassChange;
                chDelay.Visibility = Visibility.Visible;
                chDelay.InitialModule(moddata);
                grdDelay.Children.Add(chDelay);
            }
            ctrGain.InitialModule(moddata);
            // A gain change only starts the debounce timer; the actual send happens in SendGain.
            ctrGain.evnGainChange += evnGainChange;
            if (DeviceModel.Matrix == 1)
            {
                // outputMTX exists only on matrix models and sourceDATA only on selectable-source
                // models. UpdateMatrix and InputSource_Click choose between them by the same model
                // flags.
                outputMTX = new Matrix_DATA(moddata);
            }
            if (DeviceModel.SelInputSource == 1)
            {
                sourceDATA = new Device_Source_DATA(moddata);
            }

            // There are three limiter layouts. No limiter hides limiter and meter. Any PEAK_RMS
            // format adds one GraphLimiter per such format to stkLimit. Otherwise a single
            // PeakLimiter goes into grdLimit.
            if ((DeviceModel.Output_limit_peak == LimiterFormat.NO_LIM) && (DeviceModel.Output_limit_rms == LimiterFormat.NO_LIM))
            {
                bShowLimiter = false;
                bShowVU = false;
            }
            else if ((DeviceModel.Output_limit_peak == LimiterFormat.PEAK_RMS) || (DeviceModel.Output_limit_rms == LimiterFormat.PEAK_RMS))
            {
                // Both graph limiters report through PeaklimitChange, the same handler as the
                // single PeakLimiter.
                if (DeviceModel.Output_limit_rms == LimiterFormat.PEAK_RMS)
                {
                    blkRMSVU = true;
                    blkLimitRMS = new GraphLimiter(moddata, LimiterType.RMS);
                    blkLimitRMS.evnDataChange += PeaklimitChange;
                    this.stkLimit.Children.Add(blkLimitRMS);
                }
                if (DeviceModel.Output_limit_peak == LimiterFormat.PEAK_RMS)
                {
                    blkPeakVU = true;
                    blkLimitPeak = new GraphLimiter(moddata, LimiterType.Peak);
                    blkLimitPeak.evnDataChange += PeaklimitChange;
                    this.stkLimit.Children.Add(blkLimitPeak);
                }
                bShowLimiter = true;
                bShowVU = true;
            }
            else
            {
                bShowLimiter = true;
                bShowVU = true;
                blkLimit = new PeakLimiter();
                blkLimit.evnDataChange += new PeakLimiter.LimitEvent(PeaklimitChange);
                blkLimit.CreateLimit(moddata);
                grdLimit.Children.Add(blkLimit);
            }

            ctrMute.InitialModule(moddata);
            ctrPhase.InitialModule(moddata);

            stkInputSource.Children.Clear();
            stkOutputLink.Children.Clear();

            // The counts come from the stored header. HalfOutputNum is the number of pairs that
            // the link buttons offer.
            InputNum = DSPcore.lib.DSPdata.GetInputPort(moddata);
            OutputNum = DSPcore.lib.DSPdata.GetOutputPort(moddata);
            HalfOutputNum = DSPcore.lib.DSPdata.GetOutputPort(moddata) / 2;
            // A stored link larger than the number of pairs has no button, so it is cleared to 0
            // on the device before the buttons are built.
            if (LinkData > HalfOutputNum)
            {
                ManageDSP.OUTPUT_LINK(moddata,0);
            }
            // With inputs, the source row has one button per input, built only on matrix models,
            // and the link row always has one button per pair. Without inputs, the source row has
            // one button per output on selectable-source models. Links then use pair buttons when
            // there is more than one pair, or a single toggle otherwise.
            if (InputNum > 0)
            {
                bShowCHname = true;
                if (DeviceModel.Matrix == 1)
                { // menu
                    bShowSourceSelect = true;
                    Array.Resize(ref cmdInputSource, InputNum);
                    for (int i = 0; i < InputNum; i++)
                    {
                        cmdInputSource[i] = new Button();
                        // Uid holds the 0-based index and Content the 1-based label; the click
                        // handlers find the index with Array.IndexOf rather than reading these.
                        cmdInputSource[i].Uid = i.ToString();
                        cmdInputSource[i].Content = (i + 1).ToString();
                        cmdInputSource[i].Click += new RoutedEventHandler(InputSource_Click);
                        stkInputSource.Children.Add(cmdInputSource[i]);
                    }
                }
                else
                {
                    bShowSourceSelect = false;
                }
                bShowLink = true;
                bShowMultiLink = true;
                Array.Resize(ref cmdOutputLink, HalfOutputNum);
                for (int i = 0; i < (HalfOutputNum); i++)
                {
                    cmdOutputLink[i] = new Button();
                    cmdOutputLink[i].Uid = i.ToString();
                    cmdOutputLink[i].Content = (i + 1).ToString();
                    cmdOutputLink[i].Click += new RoutedEventHandler(OutputLink_Click);
                    stkOutputLink.Children.Add(cmdOutputLink[i]);
                }
            }
            else
            {
                if (DeviceModel.SelInputSource == 1)
                { // menu
                    bShowSourceSelect = true;


                    // Here the sources are numbered by output port, so 4 outputs give source
                    // buttons 1 to 4.
                    Array.Resize(ref cmdInputSource, OutputNum);
                    for (int i = 0; i < OutputNum; i++)
                    {
                        cmdInputSource[i] = new Button();
                        cmdInputSource[i].Uid = i.ToString();
                        cmdInputSource[i].Content = (i + 1).ToString();
                        cmdInputSource[i].Click += new RoutedEventHandler(InputSource_Click);
                        stkInputSource.Children.Add(cmdInputSource[i]);
                    }

                    bShowLink = true;
                    // For example, 2 outputs give HalfOutputNum 1, so only the single link toggle
                    // appears.
                    if (HalfOutputNum > 1)
                    {
                        bShowMultiLink = true;
                        Array.Resize(ref cmdOutputLink, HalfOutputNum);
                        for (int i = 0; i < HalfOutputNum; i++)
                        {
                            cmdOutputLink[i] = new Button();
                            cmdOutputLink[i].Uid = i.ToString();
                            cmdOutputLink[i].Content = (i + 1).ToString();
                            cmdOutputLink[i].Click += new RoutedEventHandler(OutputLink_Click);
                            stkOutputLink.Children.Add(cmdOutputLink[i]);
                        }
                    }
                    else
                    {
                        bShowSingleLink = true;
                    }
                }
                else
                {
                    bShowSourceSelect = false;
                    bShowLink = false;
                }

                // Without inputs, the name box appears only when there are more than two outputs.
                if (OutputNum > 2)
                {
                    bShowCHname = true;
                }
                else
                {
                    bShowCHname = false;
                }
            }
            // Runs after the layout flags are set; it builds bCHlabel from DeviceModel and
            // chindex.
            UpdateLang();

            // On FIR models the FIR button takes the place of the save and load buttons.
            if (DeviceModel.Output_FIR > 0)
            {
                bFIRbutton = true;
                bSaveLoadButton = false;
                OnPropertyChanged(nameof(bFIRbutton));
                OnPropertyChanged(nameof(bSaveLoadButton));
            }


            OnPropertyChanged(nameof(bShowFIR));
            OnPropertyChanged(nameof(bShowLimiter));
            OnPropertyChanged(nameof(bShowVU));
            OnPropertyChanged(nameof(bShowCHname));
            OnPropertyChanged(nameof(bShowSourceSelect));
            OnPropertyChanged(nameof(bShowLink));
            OnPropertyChanged(nameof(bShowSingleLink));
            OnPropertyChanged(nameof(bShowMultiLink));

            // Resources are cleared before the current theme dictionary is merged, so only one
            // theme stays merged; ThemeChange repeats these two steps.
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
        }
        /// <summary>
        /// Reloads the theme dictionary and captions, then asks each child to restyle. The
        /// null-conditional calls skip children the model did not build.
        /// </summary>
        private void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);

            UpdateLang();
            ctrEQ?.ThemeChange();
            chDelay?.ThemeChange();
            ctrGain.ThemeChange();
            ctrMute.ThemeChange();
            ctrPhase.ThemeChange();
            blkLimit?.ThemeChange();
            xovHPF.ThemeChange();
            xovLPF.ThemeChange();
        }
        /// <summary>
        /// Command from main program to update data from DSP Protocol
        /// </summary>
        /// <param name="typ"></param>
        public void UpdateData(DataStruct.tag_Channel_Data_type typ)
        {
            // FIR data is refreshed only once the FIR block exists, which happens on the first
            // cmdFIR_Click.
            if ((typ == DataStruct.tag_Channel_Data_type.FIR) && (BlockFIR != null))
            {
                BlockFIR.UpdateData();
            }
        }
        /// <summary>
        /// Command from main program to update data from DSP Protocol
        /// </summary>
        /// <param name="mtype"></param>
        public void UpdateData(MODULE_TYPE mtype)
        {
            if (mtype == MODULE_TYPE.HPF_SEND)
            {
                ctrEQ?.UpdateEQ();
                ctrGEQ?.UpdateEQ();
            }
            else if (mtype == MODULE_TYPE.HPF_ENA)
            {
                ctrEQ?.UpdateBypass();
                ctrGEQ?.UpdateBypass();
            }
            else if (mtype == MODULE_TYPE.GAIN)
            {
                UpdateGain();
            }
            else if (mtype == MODULE_TYPE.XOVER_2_2_SEND)
            {
                this.xovHPF.UpdateDSPdata(moddata);
                // The HPF crossover control and the EQ band numbered by XOVER_2P2_FREQUENCY
                // refresh together; XOVER_2_4_SEND below does the same for the LPF side.
                ctrEQ?.UpdateEQ((int)tag_OutXover.XOVER_2P2_FREQUENCY);
                ctrGEQ?.UpdateEQ();
            }
            else if (mtype == MODULE_TYPE.XOVER_2_4_SEND)
            {
                this.xovLPF.UpdateDSPdata(moddata);
                ctrEQ?.UpdateEQ((int)tag_OutXover.XOVER_2P4_FREQUENCY);
                ctrGEQ?.UpdateEQ();
            }
            else if ((mtype == MODULE_TYPE.DELAY) || (mtype == MODULE_TYPE.DELAY_SW))
            {
                UpdateDelay();
            }
            else if (mtype == MODULE_TYPE.LIMITER_PEAK)
            {
                UpdateLimit();
            }
            else if (mtype == MODULE_TYPE.CHANNEL_NAME)
            {
                UpdateName();
            }
            else if ((mtype == MODULE_TYPE.PHASE) || (mtype == MODULE_TYPE.MUTE))
            {
                UpdateButton();
            }
            else if (mtype == MODULE_TYPE.MATRIX_GAIN)
            {
                UpdateMatrix();
            }
            else if ((mtype == MODULE_TYPE.CHANNEL_LINK) || (mtype == MODULE_TYPE.CH_LEVEL_LOAD_SAVE) || (mtype == MODULE_TYPE.ALL) || (mtype == MODULE_TYPE.OP))
            {
                // UpdateLINK has to come first: it replaces chLink and hands it to the children
                // before they reload their data.
                UpdateLINK();
                UpdateMatrix();
                UpdateName();
                UpdateButton();
                ctrEQ?.UpdateEQ();
                ctrGEQ?.UpdateEQ();
                xovHPF.UpdateDSPdata(moddata);
                xovLPF.UpdateDSPdata(moddata);
                UpdateDelay();
                UpdateGain();
                UpdateLimit();
                UpdateFIRbypass();
                UpdateLang();
            }
            else if (mtype == MODULE_TYPE.CHANNEL_MODE)
            {
                xovHPF.UpdateDSPdata(moddata);
                xovLPF.UpdateDSPdata(moddata);
                ctrEQ?.UpdateEQ();
                ctrGEQ?.UpdateEQ();
            }
            else if (mtype == MODULE_TYPE.UPDATE_LANGUAGE)
            {
                ThemeChange();
            }
            else if (mtype == MODULE_TYPE.FIR_LOAD)
            {
                if (BlockFIR != null)
                {
                    BlockFIR.UpdateData();
                }
            }
            else if (mtype == MODULE_TYPE.FIR_BYPASS)
            {
                UpdateFIRbypass();
            }
        }

        private void UpdateName()
        {
            // Overwrites the text box with the stored name, so any unsent typing is discarded; it
            // runs on lost focus and after Enter.
            this.txtChname.Text = chName;
        }
        private void UpdateGain()
        {
            ctrGain.UpdateGain();
        }
        private void UpdateButton()
        {
            // Phase and mute receive the current link set with each refresh.
            ctrPhase.UpdateData(chLink);
            ctrMute.UpdateData(chLink);
        }
        private void UpdateDelay()
        {
            // Returns when no delay control was built; the model check repeats the condition under
            // which it was created.
            if (chDelay == null)
                return;
            if (DeviceModel.Output_Delay > 0)
            {
                this.chDelay.updateDelayData();
            }
        }
        /// <summary>
        /// Update EQ value,link,bypass
        /// </summary>
        /// <param name="Band"></param>
        /// <param name="cmd"></param>
        public void UpdateEQ(int Band, kStruct.EQ_CMD cmd)
        {
            if (ctrEQ != null)
            {
                if (cmd == EQ_CMD.WEQ_TF_LINK)
                    ctrEQ.UpdateEQ();
                else
                    ctrEQ.UpdateEQ(Band);
            }
            if (ctrGEQ != null)
            {
                if (cmd == EQ_CMD.WEQ_TF_LINK)
                    ctrGEQ.UpdateEQ();
                else
                    this.ctrGEQ.UpdateEQ(Band, cmd);
            }
            UpdateXoverByCMD(cmd);
        }
        /// <summary>
        /// Reads the link set again and passes it to each child. It then recolours the pair
        /// buttons: the one whose 1-based number equals LinkData turns yellow and the rest grey.
        /// For example LinkData 2 lights the second button, and 0 lights none.
        /// </summary>
        private void UpdateLINK()
        {
            chLink = ManageDSP.GetChannelLink(moddata);
            xovHPF.chLink = chLink;
            xovLPF.chLink = chLink;

            ctrEQ?.UpdateLink(chLink);
            ctrGEQ?.UpdateLink(chLink);
            chDelay?.UpdateLink(chLink);
            ctrGain.UpdateLink(chLink);
            ctrMute.chLink = chLink;
            ctrPhase.chLink = chLink;
            // The limiters receive the new chLink inside UpdateLimit.
            UpdateLimit();
            if (bShowLink)
            {
                if (bShowMultiLink)
                {
                    for (int i = 0; i < HalfOutputNum; i++)
                    {
                        if (i + 1 == LinkData)
                        {
                            cmdOutputLink[i].Background = Brushes.Yellow;
                        }
                        else
                        {
                            cmdOutputLink[i].Background = Brushes.LightGray;
                        }
                    }
                }
                else if (bShowSingleLink)
                {
                    if (LinkData == 1)
                        bSingleLinkTag = "delay_on";
                    else
                        bSingleLinkTag = "delay_off";
                    OnPropertyChanged(nameof(bSingleLinkTag));
                }
            }
        }
        private void UpdateLimit()
        {
            CheckLimitBypass();
            if (blkLimit != null)
            {
                blkLimit.chLink = chLink;
                blkLimit.UpdateData();
            }
            if (blkLimitRMS != null)
            {
                blkLimitRMS.chLink = chLink;
                blkLimitRMS.UpdateData();
            }
            if (blkLimitPeak != null)
            {
                blkLimitPeak.chLink = chLink;
                blkLimitPeak.UpdateData();
            }
        }
        /// <summary>
        /// PeakLimiter always does a full refresh. The graph limiters receive only the changed
        /// parameter.
        /// </summary>
        private void UpdateLimit(Limiter_Param_Type param)
        {
            CheckLimitBypass();
            if (blkLimit != null)
            {
                blkLimit.chLink = chLink;
                blkLimit.UpdateData();
            }
            if (blkLimitRMS != null)
            {
                blkLimitRMS.chLink = chLink;
                blkLimitRMS.UpdateData(param);
            }
            if (blkLimitPeak != null)
            {
                blkLimitPeak.chLink = chLink;
                blkLimitPeak.UpdateData(param);
            }
        }
        /// <summary>
        /// Receive VU Update
        /// </summary>
        public void UpdateVU()
        {
            // Groups have no level meters here, so nothing is read for them.
            if (moddata.GroupID > 0)
                return;
            // Dispatcher.Invoke runs the meter updates on the UI thread and waits for them to
            // finish, so a caller on another thread can use this method.
            this.Dispatcher.Invoke(() =>
            {
                ctrVUout.posvalue = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_AFLlevel[moddata.chindex];
                // While the limiter is bypassed its meter is left alone; CheckLimitBypass has
                // already disabled it.
                if (LimitBypass == kBYPASS.BYPASS_OFF)
                {
                    ctrVULimit.posvalue = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OutputLimit[moddata.chindex];
                }
            }
            );
        }

        /// <summary>
        /// Matrix models light every input button whose SendTO entry is true, so several can be
        /// lit, and the length check skips entries that have no button. Source-select models light
        /// only the button at SourceSEL minus one: SourceSEL 3 lights the third button and
        /// SourceSEL 0 lights none.
        /// </summary>
        private void UpdateMatrix()
        {
            if (DeviceModel.Matrix == 1)
            {
                bool[] outMTX = outputMTX.SendTO;
                for (int i = 0; i < outMTX.Length; i++)
                {
                    if (i < cmdInputSource.Length)
                    {
                        if (outMTX[i])
                        {
                            cmdInputSource[i].Background = Brushes.Yellow;
                        }
                        else
                        {
                            cmdInputSource[i].Background = Brushes.LightGray;
                        }
                    }
                }
            }
            else if (DeviceModel.SelInputSource == 1)
            {
                for (int i = 0; i < cmdInputSource.Length; i++)
                {
                    if (sourceDATA.SourceSEL - 1 == i)
                    {
                        cmdInputSource[i].Background = Brushes.Yellow;
                    }
                    else
                    {
                        cmdInputSource[i].Background = Brushes.LightGray;
                    }
                }
            }
        }
        /// <summary>
        /// Derives one bypass state from the limiter layout. Without limiters it is BYPASS_ON. With
        /// PEAK_RMS formats, the RMS bypass is read first when that limiter exists, and the peak
        /// bypass is read only while the state is BYPASS_OFF. Otherwise the single peak_limit
        /// bypass byte decides.
        /// </summary>
        private void CheckLimitBypass()
        {
            if ((DeviceModel.Output_limit_peak == LimiterFormat.NO_LIM) && (DeviceModel.Output_limit_rms == LimiterFormat.NO_LIM))
            {
                LimitBypass = kBYPASS.BYPASS_ON;
            }
            else if ((DeviceModel.Output_limit_peak == LimiterFormat.PEAK_RMS) || (DeviceModel.Output_limit_rms == LimiterFormat.PEAK_RMS))
            {
                if (DeviceModel.Output_limit_rms == LimiterFormat.PEAK_RMS)
                {
                    if (moddata.GroupID > 0)
                    {
                        LimitBypass = (kBYPASS)ManageGroup.arrGroupDevice[moddata.GroupID].Output_Dynamic_RMS[moddata.chindex].bypass;
                    }
                    else
                    {
                        LimitBypass = (kBYPASS)DSPdata.arrDetail[moddata.DeviceID].Output_Dynamic_RMS[moddata.chindex].bypass;
                    }
                }
                if (DeviceModel.Output_limit_peak == LimiterFormat.PEAK_RMS)
                {
                    if (LimitBypass == kBYPASS.BYPASS_OFF)
                    {
                        if (moddata.GroupID > 0)
                        {
                            LimitBypass = (kBYPASS)ManageGroup.arrGroupDevice[moddata.GroupID].Output_Dynamic_Peak[moddata.chindex].bypass;
                        }
                        else
                        {
                            LimitBypass = (kBYPASS)DSPdata.arrDetail[moddata.DeviceID].Output_Dynamic_Peak[moddata.chindex].bypass;
                        }
                    }
                }

            }
            else
            {
                if (moddata.GroupID > 0)
                {
                    LimitBypass = (kBYPASS)ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].peak_limit.bypass;
                }
                else
                {
                    LimitBypass = (kBYPASS)DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].peak_limit.bypass;
                }
            }
            // Only the bypassed case changes the meter here.
            if (LimitBypass == kBYPASS.BYPASS_ON)
            {
                ctrVULimit.DisableVU();
            }
        }
        /// <summary>
        /// Command button and send to main program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void InputSource_Click(object sender, RoutedEventArgs e)
        {
            var selectedNumber = e.Source as Button;
            // IndexOf returns -1 when e.Source is not one of the source buttons.
            int index = Array.IndexOf(cmdInputSource, selectedNumber);
            bool bRec = false;
            if ((DeviceModel.input_port_analog > 0) || (DeviceModel.input_port_digital > 0))
            {
                bRec = true;
            }
            if ((DeviceModel.SelInputSource == 1) && (bRec == false))
            {
                sourceDATA.SourceSEL = (byte)(index + 1);
            }
            else if (DeviceModel.Matrix == 1)
            {
                outputMTX.FlipMTX(index);
            }

            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.MATRIX_GAIN);
            }

            UpdateMatrix();
        }
        /// <summary>
        /// Clicking the active pair button clears the link and clicking any other selects it: with
        /// LinkData 2, button 2 sends 0 and button 3 sends 3. The event then lists every output
        /// index rather than chLink.
        /// </summary>
        private void OutputLink_Click(object sender, RoutedEventArgs e)
        {
            var selectedNumber = e.Source as Button;
            int index = Array.IndexOf(cmdOutputLink, selectedNumber) + 1;
            byte retLink = 0;


            if (index != LinkData)
            {
                retLink = (byte)index;
            }
            else
            {
                retLink = (byte)0;
            }
            ManageDSP.OUTPUT_LINK_PARAM(moddata, retLink, false);


            int len = DSPdata.GetOutputPort(moddata);
            // This local list hides the chLink field; the event below receives indices 0 to port
            // count minus one.
            int[] chLink = new int[len];
            for (int i = 0; i < len; i++)
            {
                chLink[i] = i;
            }
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.CHANNEL_LINK);
            }

        }
        private void OutputSingleLink_Click(object sender, RoutedEventArgs e)
        {
            // Linking pairs the outputs (the core stores pair group 1 on both), the other taking
            // the settings of this channel, named by its number plus one. Clicking again unlinks.
            if (LinkData == 0)
            {
                ManageDSP.OUTPUT_LINK_PARAM(moddata, moddata.chindex + 1, true);
            }
            else
            {
                ManageDSP.OUTPUT_LINK_PARAM(moddata, 0, true);
            }

            // As in OutputLink_Click, the host receives every output index.
            int len = DSPdata.GetOutputPort(moddata);
            int[] chlink = new int[len];
            for (int i = 0; i < len; i++)
            {
                chlink[i] = i;
            }

            if (evnDataChange != null)
            {
                evnDataChange(chlink, MODULE_TYPE.CHANNEL_LINK);
            }
        }
        /// <summary>
        /// Commands from XOVER_HPF_LINK to XOVER_LPF_FREQ in EQ_CMD order go to the crossover
        /// sender, and all others to the EQ sender, so this depends on those commands staying
        /// contiguous in the enum. The host then receives the band and the command with chLink.
        /// </summary>
        private void ctrEQ_EvnChangeEQvalue(int evnBand, kStruct.EQ_CMD paraChange)
        {
            if ((paraChange >= EQ_CMD.XOVER_HPF_LINK) && (paraChange <= EQ_CMD.XOVER_LPF_FREQ))
            {
                ManageDSP.OUTPUT_XOVER(moddata, paraChange);
            }
            else
            {
                ManageDSP.SEND_EQ(moddata, evnBand, paraChange);
            }

            if (evnEQchange != null)
            {
                evnEQchange(chLink, evnBand, paraChange);
            }
        }
        private void ctrEQ_evnChangeXoverValue(int evnBand, kStruct.EQ_CMD paraChange)
        {
            // Refreshes only the crossover control whose family matches the command; any other
            // command does nothing here.
            if ((paraChange == EQ_CMD.XOVER_HPF_FREQ) || (paraChange == EQ_CMD.XOVER_HPF_LR) || (paraChange == EQ_CMD.XOVER_HPF_TF))
            {
                xovHPF.UpdateDSPdata(moddata);
            }
            else if ((paraChange == EQ_CMD.XOVER_LPF_FREQ) || (paraChange == EQ_CMD.XOVER_LPF_LR) || (paraChange == EQ_CMD.XOVER_LPF_TF))
            {
                xovLPF.UpdateDSPdata(moddata);
            }
        }
        private void ctrEQ_evnChangeEQlink(int evnBand, kStruct.EQ_CMD paraChange)
        {
            UpdateXoverByCMD(paraChange);

        }
        /// <summary>
        /// GEQ section edits refresh the crossovers and are reported with the section number in the
        /// band position.
        /// </summary>
        private void ctrGEQ_evnSectionValueChanged(tag_module_header hdr, EQ_CMD cmd, int Section)
        {
            UpdateXoverByCMD(cmd);

            if (evnEQchange != null)
            {
                evnEQchange(chLink, Section, cmd);
            }
        }
        private void UpdateXoverByCMD(EQ_CMD cmd)
        {
            // Commands outside the HPF and LPF families leave both crossover controls untouched.
            if ((cmd == EQ_CMD.XOVER_HPF_FREQ) | (cmd == EQ_CMD.XOVER_HPF_LR) | (cmd == EQ_CMD.XOVER_HPF_TF) | (cmd == EQ_CMD.XOVER_HPF_LINK))
            {
                xovHPF.UpdateDSPdata(moddata);
            }
            else if ((cmd == EQ_CMD.XOVER_LPF_FREQ) | (cmd == EQ_CMD.XOVER_LPF_LR) | (cmd == EQ_CMD.XOVER_LPF_TF) | (cmd == EQ_CMD.XOVER_LPF_LINK))
            {
                xovLPF.UpdateDSPdata(moddata);
            }
        }
        /// <summary>
        /// Passes a crossover value to the EQ display, when an EQ was built.
        /// </summary>
        private void XoverChange(kStruct.EQ_CMD cmd, DataStruct.tag_crossover xovData)
        {
            if (ctrEQ != null)
            {
                ctrEQ.SetXover(cmd, xovData);
            }
        }
        private void XoverEVN(kStruct.EQ_CMD cmd)
        {
            // Sends the crossover command to the device first, then applies it to the EQ and GEQ
            // displays that exist.
            ManageDSP.OUTPUT_XOVER(moddata, cmd);
            if (ctrEQ != null)
            {
                ctrEQ.SetXover(cmd);
            }
            if (ctrGEQ != null)
            {
                ctrGEQ.XoverChange(cmd);
            }
        }

        /// <summary>
        /// The delay control's own link list and type are ignored; the host receives this editor's
        /// chLink with a fixed type, as in the phase and mute handlers below.
        /// </summary>
        private void chDelay_evnDelayChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.DELAY);
            }
        }
        private void chDelay_evnBypassChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.DELAY_SW);
            }
        }
        private void ctrPhase_evnPhaseChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.PHASE);
            }
        }
        private void ctrMute_evnMuteChange(int[] link, MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.MUTE);
            }
        }
        private void SendGain(object sender, EventArgs e)
        {
            // Stopping first makes this a single send per burst of gain changes. The host is told
            // only when chLink is not empty.
            tmrGain.Stop();
            ManageDSP.GAIN_SEND(moddata);

            if (chLink.Length == 0)
                return;
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.GAIN);
            }
        }
        private void evnGainChange(int[] link, MODULE_TYPE modType)
        {
            tmrGain.Start();
        }
        private void PeaklimitChange(int[] retCHlink, Limiter_Param_Type limType)
        {
            // Recomputes the bypass state on every limiter edit. A bypass edit also redraws the
            // limiters: PeakLimiter refreshes fully, while the graph limiters get only the bypass
            // parameter.
            CheckLimitBypass();
            if (limType == Limiter_Param_Type.bypass)
            {
                UpdateLimit(Limiter_Param_Type.bypass);
            }
            if (chLink.Length == 0)
                return;
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.LIMITER_PEAK);
            }
        }

        /// <summary>
        /// Basic DSP Process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void cmdFIR_Click(object sender, RoutedEventArgs e)
        {
            // bShowFIR is flipped first, so the check further down sees the new state.
            if (bShowFIR)
            {
                bShowFIR = false;
            }
            else
            {
                bShowFIR = true;
            }

            // The first click builds the FIR block, requests its data from the device and adds it.
            // Later clicks request fresh data only when the panel is being opened. ProcBar.Finish
            // runs in every case.
            if (BlockFIR == null)
            {
                BlockFIR = new FIRmodule(moddata);
                BlockFIR.evnDataChange += FirChange;
                BlockFIR.evnBypassChange += cmdBypassChange;
                BlockFIR.evnTools += fir_evnTools;
                ConnDSP.GET_FIR_DATA(moddata.DeviceID, IOside.Output, moddata.chindex, false);
                grdFIR.Children.Add(BlockFIR);
            }
            else
            {
                if (bShowFIR)
                {
                    ConnDSP.GET_FIR_DATA(moddata.DeviceID, IOside.Output, moddata.chindex, false);
                    BlockFIR.UpdateData();
                }
            }
            DSPcore.lib.kStruct.ProcBar.Finish();

            OnPropertyChanged(nameof(bShowFIR));
        }

        private void cmdFIR_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            cmdBypassChange();
        }
        private void cmdBypassChange()
        {
            // Sends FIR_SEND with BYPASS_NONE, then refreshes the FIR button tag from stored data
            // and reports FIR_BYPASS to the host.
            ManageDSP.FIR_SEND(moddata, DSPcore.lib.kBYPASS.BYPASS_NONE);
            UpdateData(MODULE_TYPE.FIR_BYPASS);
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.FIR_BYPASS);
            }
        }
        private void FirChange(int[] link, kStruct.MODULE_TYPE modType)
        {
            // FIR edits refresh the local view by module type before the host is told.
            UpdateData(modType);
            if (evnDataChange != null)
            {
                evnDataChange(chLink, modType);
            }
        }
        private void UpdateFIRbypass()
        {
            // The FIR block, when built, refreshes its own bypass display; the button tag then
            // follows the stored byte.
            if (BlockFIR != null) { BlockFIR.UpdateBypass(); }

            if (FIRbypass == 0)
            {
                bFIRbypass = "fir_off";
            }
            else
            {
                bFIRbypass = "fir_on";
            }
            OnPropertyChanged(nameof(bFIRbypass));
        }

        /// <summary>
        /// Editor process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtChname_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateName();
        }
        private void txtChname_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter sends the name to the device and moves focus to cmdLoad, which also fires
            // LostFocus; UpdateName then shows the stored result. Other keys only change the local
            // text.
            if (e.Key == Key.Enter)
            {
                ManageDSP.OUTPUT_STRIP(moddata, txtChname.Text);
                this.cmdLoad.Focus();
                UpdateName();
            }
        }
        private void txtChname_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Names up to seven characters use size 22, and each further character takes one point
            // off: 8 characters give 21 and 10 give 19.
            if (txtChname.Text.Length > 6)
            {
                txtChname.FontSize = 22 - (txtChname.Text.Length - 7);
            }
            else
            {
                txtChname.FontSize = 22;
            }

        }
        /// <summary>
        /// FIle process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdSaveCH_Click(object sender, RoutedEventArgs e)
        {
            // Saving is passed to the host through evnTools with HEADER_CHANNEL and this channel's
            // header.
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.HEADER_CHANNEL, kCOMMAND.SAVE_DATA);
            }
        }
        private void cmdLoadCH_Click(object sender, RoutedEventArgs e)
        {
            // After the host's load handler returns, the editor runs a full refresh and reports
            // CH_LEVEL_LOAD_SAVE. Without a handler it still refreshes from the data it already
            // has.
            if (evnTools != null)
            {
                evnTools(moddata, MODULE_TYPE.HEADER_CHANNEL, kCOMMAND.LOAD_DATA);
            }

            UpdateData(MODULE_TYPE.CH_LEVEL_LOAD_SAVE);
            if (evnDataChange != null)
            {
                evnDataChange(chLink, MODULE_TYPE.CH_LEVEL_LOAD_SAVE);
            }
        }
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        public void ControlFocus()
        {

        }
        /// <summary>
        /// Tool and file requests sent to the host, raised by the save and load buttons and by the
        /// forwarders below.
        /// </summary>
        public event ToolsCommand evnTools;
        /// <summary>
        /// Each tool forwarder here ignores the header the child sends and passes this editor's
        /// moddata instead.
        /// </summary>
        private void xov_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }
        }
        private void ctrEQ_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }
        }
        private void fir_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (evnTools != null)
            {
                evnTools(moddata, mod, cmd);
            }
        }
    }

}
