/*
 * Edits one output channel of a device, or of a group when the header's GroupID is above 0:
 * high-pass and low-pass crossover, gain, limiter, mute and phase, with a frequency graph of the
 * crossover. The header constructor fixes the channel index and output side, then CreateChannel
 * links the sub-controls to that header, loads theme strings and sets the labels. UpdateData pulls
 * stored values into the sub-controls and redraws. Dragging on the graph moves crossover
 * frequencies and sends them through ctrHPF_evnXover. Gain changes are held until tmrGain ticks
 * and then sent by SendGain.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.ComponentModel;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.Device;

/// <summary>
///     OutputEditor.xaml 的互動邏輯
/// </summary>
public partial class NorneRoOutputEditor : UserControl, INotifyPropertyChanged
{
    #region "Public parameter"

    #endregion
    #region "Private parameter"
    private kStruct.tag_module_header moddata;
    /// <summary>
    /// Filled by ManageDSP.GetChannelLink. When it is empty, SendGain still sends the gain but
    /// raises no evnDataChange.
    /// </summary>
    public int[] chLink;
    bool RESupdate;
    private DstackModel subModel;
    private byte chNumber, chModel;
    /// <summary>
    /// Holds back gain sends; its interval is pgmConfig.FloodTime.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer tmrGain = new ();

    private EQfft.EQfftGenerator fftGen;
    private bool isStereo;
    private int tmpPK;
    private XoverView xovData;
    /// <summary>
    /// Set by UpdateLabel from the channel index.
    /// </summary>
    private IOside ChannelType = IOside.AMP;

    #endregion

    #region "Public properties"
    /// <summary>
    /// Group channels are read from ManageGroup.arrGroupDevice and device channels from
    /// DSPdata.arrDevice. Panels built by the header constructor always have IOside Output.
    /// </summary>
    private kPHASE PhaseData
    {
        get
        {
            if (moddata.GroupID > 0)
            {
                if (moddata.IOside == IOside.Input)
                    return (kPHASE)DSPcore.lib.ManageGroup.arrGroupDevice[moddata.GroupID].InputData[moddata.chindex].pol;
                return (kPHASE)DSPcore.lib.ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].pol;
            }

            if (moddata.IOside == IOside.Input)
                return (kPHASE)DSPdata.arrDevice[moddata.DeviceID].InputData[moddata.chindex].pol;
            return (kPHASE)DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].pol;
        }
    }

    private kMUTE Mutedata
    {
        get
        {
            if (moddata.GroupID > 0)
            {
                if (moddata.IOside == IOside.Input)
                    return (kMUTE)DSPcore.lib.ManageGroup.arrGroupDevice[moddata.GroupID].InputData[moddata.chindex].Mute;
                return (kMUTE)DSPcore.lib.ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[moddata.chindex].Mute;
            }

            if (moddata.IOside == IOside.Input)
                return (kMUTE)DSPdata.arrDevice[moddata.DeviceID].InputData[moddata.chindex].Mute;
            return (kMUTE)DSPdata.arrDevice[moddata.DeviceID].OutputData[moddata.chindex].Mute;
        }
    }

    public string ChannelName { get; set; } = "OUTPUT";

    public string ChannelTitle { get; set; } = "OUTPUT";

    public string ChannelDescription { get; set; } = "OUTPUT";
    #endregion
    #region "Binding UI Text"

    public string bMuteCMD { get; set; }
    public string bUn_MuteCMD { get; set; }
    public string bPhaseCMD { get; set; }
    public string bOut_PhaseCMD { get; set; }
    public string bMonoOutput { get; set; }
    public string bStereoOutput { get; set; }
    public string bOutput { get; set; }

    public string bAmpTypeIN { get; set; }
    public string bAmpTypeEX { get; set; }

    /// <summary>
    /// FindResource only finds these strings once the theme dictionary is merged, and UpdateLabel
    /// needs subModel, so this runs only after both are set. Example: a split panel with chNumber 0
    /// gets the split text plus " Port:1".
    /// </summary>
    private void UpdateLang()
    {
        bOutput = FindResource("strHoutput") as string;
        bMuteCMD = FindResource("mutMute") as string;
        bUn_MuteCMD = FindResource("mutUN_Mute") as string;
        bPhaseCMD = FindResource("phaNormal") as string;
        bOut_PhaseCMD = FindResource("phaInvert") as string;
        bAmpTypeIN = FindResource("ba_AmpTypeIN") as string;
        bAmpTypeEX = FindResource("ba_AmpTypeEx") as string;
        bMonoOutput = FindResource("ba_ChTypeMono") as string;
        if (isStereo)
            bStereoOutput = FindResource("ba_ChTypeStereo") as string;
        else
            bStereoOutput = (FindResource("ba_ChTypeSplit") as string) + " Port:" + (chNumber + 1);
        UpdateButton();
        UpdateLabel();
    }

    #endregion
    #region "Delegate & Event"

    #endregion
    /// <summary>
    /// Builds no channel: moddata, fftGen and subModel stay unset, so the DSP-backed members depend
    /// on the header constructor.
    /// </summary>
    public NorneRoOutputEditor()
    {
        InitializeComponent();

        DataContext = this;
    }

    public NorneRoOutputEditor(kStruct.tag_module_header hdr, byte chNum, byte DstackModel, bool stereo)
    {
        InitializeComponent();

        DataContext = this;

        // Band number 0 with no Q blocks keeps the graph to the two crossover curves set in
        // SelfDrawEQ.
        fftGen = new EQfft.EQfftGenerator(0);
        userfft.BandNumber = 0;
        userfft.DrawQblock = false;
        userfft.DrawHighResGline = false;
        userfft.onFFTMouseMoveEvent += onfftDrawMouseMove;

        chModel = DstackModel;
        moddata = hdr;
        isStereo = stereo;
        // In stereo mode each channel takes two indices, so chNum 1 gives chindex 2; chNumber
        // always stays the panel's own number.
        if (isStereo)
        {
            moddata.chindex = (byte)(chNum * 2);
            chNumber = chNum;
        }
        else
        {
            moddata.chindex = chNum;
            chNumber = chNum;
        }

        moddata.IOside = IOside.Output;
        CreateChannel(moddata);
    }

    private void CreateChannel(kStruct.tag_module_header hdr)
    {
        RESupdate = true;
        tmrGain.Tick += SendGain;
        tmrGain.Interval = DSPcore.lib.kStruct.pgmConfig.FloodTime;

        // chLink must exist before it is handed to xovData and the two crossover controls.
        chLink = ManageDSP.GetChannelLink(moddata);
        xovData = new XoverView(moddata);
        xovData.chLink = chLink;
        // subModel must exist before UpdateLang, whose UpdateLabel call reads OutputAMP and
        // OutputPort.
        subModel = new DstackModel(chModel);

        ctrHPF.chLink = chLink;
        ctrLPF.chLink = chLink;
        ctrHPF.CreateXover(moddata);
        ctrLPF.CreateXover(moddata);
        ctrGain.SetModdata(moddata);
        ctrGain.evnGainChange += evnGainChange;
        ctrLimiter.CreateLimiter(moddata);

        //Language
        Resources.Clear();
        Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
        UpdateLang();

        RESupdate = false;
    }

    /// <summary>
    /// The strings are reloaded from the new theme before the child controls re-render.
    /// </summary>
    public void ThemeChange()
    {
        Resources.Clear();
        Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
        UpdateLang();
        // Rendering over item
        ctrHPF.ThemeChange();
        ctrLPF.ThemeChange();
        ctrLimiter.ThemeChange();
        ctrGain.ThemeChange();
    }

    private void UpdateLabel()
    {
        // Indices below OutputAMP are AMP outputs with a TYPE3 limiter, and the rest are AUX with
        // TYPE1. Example: with OutputAMP 4, chindex 4 is AUX.
        if (moddata.chindex < subModel.OutputAMP)
        {
            ChannelType = IOside.AMP;
            ChannelDescription = bAmpTypeIN;

            ctrLimiter.LimitType = LimiterType.TYPE3;
        }
        else
        {
            ChannelType = IOside.AUX;
            ChannelDescription = bAmpTypeEX;

            ctrLimiter.LimitType = LimiterType.TYPE1;
        }
        ChannelTitle = $"{bOutput}{chNumber + 1}";
        // Only the last port is labelled mono. With OutputPort 5, chindex 4 matches.
        if (moddata.chindex + 1 == subModel.OutputPort)
            ChannelName = bMonoOutput;
        else
            ChannelName = bStereoOutput;
        OnPropertyChanged(nameof(ChannelName));
        OnPropertyChanged(nameof(ChannelTitle));
        OnPropertyChanged(nameof(ChannelDescription));
    }

    public void UpdateData(kStruct.MODULE_TYPE mtype)
    {
        // Each OUTPUT or ALL refresh steps the progress bar four times. Any other module type
        // only redraws the graph.
        if (mtype == kStruct.MODULE_TYPE.OUTPUT || mtype == kStruct.MODULE_TYPE.ALL)
        {
            ctrHPF.GetDSPdata();
            ProcBar.INCtab();
            ctrLPF.GetDSPdata();
            ProcBar.INCtab();

            ctrGain.UpdateGain();
            ProcBar.INCtab();

            ctrLimiter.UpdateLimit();
            ProcBar.INCtab();

            UpdateButton();
        }

        // The graph is redrawn for every module type.
        SelfDrawEQ();
    }

    private void UpdateButton()
    {
        // Each button shows the label for the current state, and its Tag carries that state as a
        // key.
        if (PhaseData == kPHASE.DSP_PHASE_NORMAL)
        {
            cmdPhase.Content = bPhaseCMD;
            cmdPhase.Tag = "phase_nor";
        }
        else
        {
            cmdPhase.Content = bOut_PhaseCMD;
            cmdPhase.Tag = "phase_inv";
        }

        if (Mutedata == kMUTE.DSP_UNMUTE)
        {
            cmdMute.Content = bMuteCMD;
            cmdMute.Tag = "mute";
        }
        else
        {
            cmdMute.Content = bUn_MuteCMD;
            cmdMute.Tag = "un_mute";
        }
    }

    /// <summary>
    /// Only device channels show levels (GroupID 0). The levels are read on the calling thread, and
    /// only the VU update is marshalled to the UI thread.
    /// </summary>
    public void UpdateVU()
    {
        if (moddata.GroupID == 0)
        {
            var OutLevel = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OUTPUT_AFLlevel[moddata.chindex];
            // The limiter level is passed only while the limiter is not bypassed.
            if (ctrLimiter.LimitBypass == kBYPASS.BYPASS_OFF)
            {
                var OutLimit = DSPdata.arrDevice[moddata.DeviceID].DSPlevel.OutputLimit[moddata.chindex];
                Dispatcher.Invoke(() => ctrVU.UpdateVU(OutLevel, OutLimit));
            }
            else
            {
                Dispatcher.Invoke(() => ctrVU.UpdateVU(OutLevel));
            }
        }
    }

    #region "-- FFT drawing --"

    private void onfftDrawMouseMove(int freqindex, int gaindex, int qindex, int pkindex, MouseEventArgs e)
    {
        // Every graph mouse move resets ConnDSP.FeedBackEnableCount to 0.
        ConnDSP.FeedBackEnableCount = 0;
        if (qindex > 67) qindex = 68;
        if (pkindex >= 0)
        {
            tmpPK = pkindex;
            // A cutoff changes only when freqindex is not -101 and qindex is -100. Peak indices 31
            // and 32 are the HPF and LPF bands set in SelfDrawEQ.
            if (freqindex != -101 && qindex == -100)
            {
                // control cutoff frequency
                if (pkindex == 31)
                {
                    // A command goes out only when the index changes, so small moves within one
                    // frequency step send nothing.
                    if (xovData.HPFfreq != (ushort)freqindex)
                    {
                        xovData.HPFfreq = (ushort)freqindex;
                        ctrHPF_evnXover(EQ_CMD.DSP_OUT_HPF_FREQ);
                    }
                }
                else if (pkindex == 32)
                {
                    if (xovData.LPFfreq != (ushort)freqindex)
                    {
                        xovData.LPFfreq = (ushort)freqindex;
                        // The LPF also goes through ctrHPF_evnXover, and the command argument
                        // picks which cutoff is sent.
                        ctrHPF_evnXover(EQ_CMD.DSP_OUT_LPF_FREQ);
                    }
                }
            }
        }
    }

    private void SelfDrawEQ()
    {
        // The band numbers 31 and 32 must match the peak indices checked in onfftDrawMouseMove.
        fftGen.setEQParam(ctrHPF.XoverParam.param, 31, userfft);
        fftGen.setEQParam(ctrLPF.XoverParam.param, 32, userfft);
        fftGen.setFFTAdapter(userfft);

        // The redraw runs through userfft's dispatcher from a pool task, so the caller does not
        // wait on it.
        _ = Task.Run(() => { userfft.Dispatcher.Invoke(userfft.Redraw); });
    }

    #endregion
    #region "-- Slider event --"
    /// <summary>
    /// After the send, both crossover controls reload from moddata and the graph is redrawn.
    /// </summary>
    private void ctrHPF_evnXover(EQ_CMD cmd)
    {
        ManageDSP.OUTPUT_XOVER(moddata, cmd);
        ctrHPF.UpdateDSPdata(moddata);
        ctrLPF.UpdateDSPdata(moddata);
        SelfDrawEQ();
    }

    private void SendGain(object sender, EventArgs e)
    {
        // The timer stops first, so one tick sends one gain command.
        tmrGain.Stop();
        ManageDSP.OUTPUT_GAIN(moddata);
        if (chLink.Length == 0)
            return;
        evnDataChange?.Invoke(chLink, kStruct.MODULE_TYPE.GAIN);
    }

    /// <summary>
    /// The link and module arguments are ignored. The send waits for the tmrGain tick, and SendGain
    /// uses this panel's own chLink.
    /// </summary>
    private void evnGainChange(int[] link, kStruct.MODULE_TYPE modType)
    {
        tmrGain.Start();
    }
    #endregion
    #region "-- Command button event --"
    private void cmdMute_Click(object sender, RoutedEventArgs e)
    {
        // After the command, UpdateButton reads Mutedata again so the button matches the stored
        // state.
        ManageDSP.OUTPUT_MUTE(moddata);
        UpdateButton();
    }

    private void cmdPhase_Click(object sender, RoutedEventArgs e)
    {
        ManageDSP.OUTPUT_PHASE(moddata);
        UpdateButton();
    }

    public event ToolsCommand evnTools;

    private void ctr_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
    {
        // The event is forwarded with this panel's moddata, not the header it received.
        evnTools?.Invoke(moddata, mod, cmd);
        // A paste or load has changed the stored crossover, so both panels and the graph reload.
        ctrHPF.GetDSPdata();
        ctrLPF.GetDSPdata();
        SelfDrawEQ();
    }
    #endregion
}
