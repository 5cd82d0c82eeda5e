/*
 * Edits one input channel of a DSP device or device group. CreateChannel takes a module header,
 * builds the EQ and GEQ panels and the link and source selectors, and shows or hides delay and
 * meters according to the device model's capability counts. Every read goes through properties
 * that use the group table when GroupID is above zero and the per-device table otherwise. User
 * edits go to the device through ManageDSP calls and are then reported through evnDataChange,
 * evnEQchange or evnTools with the current link list; gain edits are first held back by a timer.
 * Refreshes from outside arrive through UpdateData, UpdateVU and UpdateEQ, which redraw from the
 * shared data tables.
 */
using DSP.Controls.DSPmodule;
using DSP.Controls.Themes;
using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using DB = DSPcore.lib.DSPdata;
using DG = DSPcore.lib.ManageGroup;
using MDSP = DSPcore.lib.ManageDSP;
using kSt = DSPcore.lib.kStruct;
using kCMD = DSPcore.lib.kCOMMAND;
using MOD = DSPcore.lib.kStruct.MODULE_TYPE;
using System.Threading.Tasks;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Interaction logic for PicoRackInputEditor.xaml
    /// </summary>
    public partial class PicoRackInputEditor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Header of the channel being edited. Every property below indexes the shared tables by
        /// its GroupID, DeviceID and chindex, so CreateChannel must set it before anything else
        /// reads them.
        /// </summary>
        private kSt.tag_module_header moddata;
        /// <summary>
        /// Channels linked to this one, read from GetChannelLink. It is passed along with every
        /// change event and pushed into the child controls by updateLINK.
        /// </summary>
        public int[] chLink;

        /// <summary>
        /// Each panel is created only when the model reports input EQ or GEQ, so it stays null
        /// otherwise and every use checks for null.
        /// </summary>
        private EQ.ChannelEQknob8 ctrEQ;
        private EQ.ChannelGEQ ctrGEQ;

        public delegate void EQfile(kSt.tag_module_header hdr, kSt.EQ_CMD cmd);
        public delegate void ctrDataChange(int[] link, kSt.MODULE_TYPE modType);
        public delegate void ctrEQdataChange(int[] link, int Band, kSt.EQ_CMD paraChange);

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event ctrEQdataChange evnEQchange;
        public event EQfile evnEQfile;
        public event ctrDataChange evnDataChange;
        /// <summary>
        /// Model capabilities come from the group entry when GroupID is above zero, and from the
        /// device entry otherwise; the properties that follow use the same rule.
        /// </summary>
        private kSt.Device_Model DeviceModel
        {
            get
            {
                if (moddata.GroupID > 0)
                    return DG.arrGroupDevice[moddata.GroupID].ModelData;
                else
                    return DB.arrDevice[moddata.DeviceID].ModelData;
            }
        }
        private byte subModel
        {
            get
            {
                if (moddata.GroupID > 0)
                    return DG.arrGroupDevice[moddata.GroupID].SubModel;
                else
                    return DB.arrDevice[moddata.DeviceID].DeviceDetail.SubModel;
            }
        }
        /// <summary>
        /// Link state of this channel: zero means not linked. In the combo layout it is also the
        /// list index to select.
        /// </summary>
        private byte LinkValue
        {
            get
            {
                if (moddata.GroupID > 0)
                    return DG.arrGroupDevice[moddata.GroupID].InputData[moddata.chindex].Link;
                else
                    return DB.arrDevice[moddata.DeviceID].InputData[moddata.chindex].Link;
            }
        }
        /// <summary>
        /// Group names are stored as a char array and trimmed into a string; device names are read
        /// from the detail table.
        /// </summary>
        private string chName
        {
            get
            {
                if (moddata.GroupID > 0)
                    return kSt.trimChartoString(new string(DG.arrGroupDevice[moddata.GroupID].InputData[moddata.chindex].name));
                else
                    return DB.arrDetail[moddata.DeviceID].Input_name[moddata.chindex].Name_String;
            }
        }
        /// <summary>
        /// Changes made straight to the dependency property, for example by a binding, come back
        /// through onLangChange and the Lang setter, so UpdateLang also runs for them.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(kSt.Language), typeof(PicoRackInputEditor), new FrameworkPropertyMetadata(kSt.Language.English, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLangChange)));
        public kSt.Language Lang
        {
            get { return (kSt.Language)GetValue(LangProperty); }
            set
            {
                SetValue(LangProperty, value);
                UpdateLang();
            }
        }
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is PicoRackInputEditor ctr)
                ctr.Lang = (kSt.Language)args.NewValue;
        }
        /// <summary>
        /// Caption bound from XAML. It is a plain property, so UpdateLang raises PropertyChanged
        /// for it by hand.
        /// </summary>
        public string bCHlabel { get; set; }
        /// <summary>
        /// Builds the caption in Thai or English. Without stereo link inputs the number is chindex
        /// + 1, so chindex 0 shows as INPUT 1. The link button text is set in the same pass.
        /// </summary>
        private void UpdateLang()
        {
            if (Lang == kSt.Language.Thai)
            {
                // On stereo-link models, even channel indices are labelled left and odd ones
                // right.
                if (DeviceModel.StereoLinkInput > 0)
                {
                    if (moddata.chindex % 2 == 0)
                        bCHlabel = "ช่อง L";
                    else
                        bCHlabel = "ช่อง R";
                }
                else
                    bCHlabel = "ช่อง " + (moddata.chindex + 1).ToString();
                cmdLink.Content = "พ่วงการ\nปรับแต่ง";
            }
            else
            {
                if (DeviceModel.StereoLinkInput > 0)
                {
                    if (moddata.chindex % 2 == 0)
                        bCHlabel = "INPUT L";
                    else
                        bCHlabel = "INPUT R";
                }
                else
                    bCHlabel = "INPUT " + (moddata.chindex+ 1).ToString();
                cmdLink.Content = "LINK L-R";
            }
            OnPropertyChanged("bCHlabel");
        }
        /// <summary>
        /// Holds back gain sends. Each gain change starts the timer, and SendGain stops it on its
        /// first tick after FloodTime, so a send happens on a tick rather than on every slider
        /// step.
        /// </summary>
        private DispatcherTimer tmrGain = new DispatcherTimer();
        /// <summary>
        /// When false, INPUT_GAIN refreshes from UpdateData are ignored; the full-refresh cases
        /// still update the gain.
        /// </summary>
        public bool isFocus = true;
        public PicoRackInputEditor()
        {
            InitializeComponent();
            this.DataContext = this;

            tmrGain.Tick += new EventHandler(SendGain);
            tmrGain.Interval = kSt.pgmConfig.FloodTime;
        }
        /// <summary>
        /// Layout flags bound from XAML. CreateChannel sets them and raises PropertyChanged for
        /// each.
        /// </summary>
        public bool bLinkButton { get; set; }
        public bool bLinkBox { get; set; }
        public bool bInputSource { get; set; }
        public bool bVU { get; set; }
        public void CreateChannel(kSt.tag_module_header hdr)
        {
            moddata = hdr;
            // Forced to the input side whatever the passed header says, before the link list is
            // read.
            moddata.IOside = DSPcore.lib.IOside.Input;
            chLink = MDSP.GetChannelLink(moddata);
            // Level meters are turned on only for a single device, which matches UpdateVU
            // returning at once for groups.
            if (moddata.GroupID == 0)
            {
                bVU = true;
                OnPropertyChanged("bVU");
            }
            if (DeviceModel.Input_EQ > 0)
            {
                ctrEQ = new EQ.ChannelEQknob8();
                ctrEQ.LPF = false;
                ctrEQ.HPF = false;
                ctrEQ.TypeFilter = true;
                ctrEQ.EvnChangeEQvalue += ctrEQ_EvnChangeEQvalue;
                ctrEQ.evnTools += ctrEQ_evnTools;

                ctrEQ.CreateEQ(moddata);
                grdEQ.Children.Add(ctrEQ);
            }
            if (DeviceModel.Input_GEQ > 0)
            {
                ctrGEQ = new EQ.ChannelGEQ(moddata);
                ctrGEQ.evnSectionValueChanged += ctrGEQ_EvnChangeEQvalue;
                ctrGEQ.evnTools += ctrEQ_evnTools;
                grdEQ.Children.Add(ctrGEQ);
            }

            // More than two input ports gets the numbered link combo; one or two ports get the
            // single L-R toggle button. UpdateButton checks bLinkBox to know which of the two to
            // set.
            if (DeviceModel.Input_port > 2)
            {
                CreateLinkList();
                bLinkBox = true;
            }
            else
                bLinkButton = true;

            if (DeviceModel.SelInputSource > 0)
            {
                CreateSourceList();
                bInputSource = true;
            }
            OnPropertyChanged("bLinkButton");
            OnPropertyChanged("bLinkBox");
            OnPropertyChanged("bInputSource");

            ctrMute.InitialModule(moddata);
            ctrPhase.InitialModule(moddata);
            if (DeviceModel.Input_Delay > 0)
            {
                ctrDelay.Visibility = Visibility.Visible;
                ctrDelay.InitialModule(moddata);
            }
            else
            {
                ctrDelay.Visibility = Visibility.Hidden;
            }

            if (DeviceModel.Input_VU > 0)
            {
                borVuInput.Visibility = Visibility.Visible;
            }
            else
                borVuInput.Visibility = Visibility.Collapsed;

            if (DeviceModel.Input_VU_afl > 0)//AFL vu
                borVUafl.Visibility = Visibility.Visible;
            else
                borVUafl.Visibility = Visibility.Collapsed;

            // The slider's change event only starts tmrGain; the send itself happens in SendGain.
            ctrGain.evnGainChange += new GainSliderModule.ctrDataChange(ctrGain_evnGainChange);
            ctrGain.InitialModule(moddata);

            kSt.ProcBar.INCtab();

            // Set after moddata and the layout are ready, since UpdateLang reads DeviceModel and
            // writes cmdLink.
            Lang = kSt.pgmConfig.Lang;
            // Local resources are replaced by the current theme dictionary; ThemeChange repeats
            // this when UPDATE_LANGUAGE arrives.
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }

        private void ThemeChange()
        {
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            Lang = kSt.pgmConfig.Lang;
            if (ctrEQ != null)
                ctrEQ.ThemeChange();
            ctrGain.ThemeChange();
            ctrDelay.ThemeChange();
            ctrMute.ThemeChange();
            ctrPhase.ThemeChange();
        }
        /// <summary>
        /// Refreshes the part named by the module type from the shared tables. INPUT_STRIP, PEAK
        /// and ALL refresh everything, and they read the link list first so the child controls
        /// already hold the new chLink when they redraw.
        /// </summary>
        public void UpdateData(MOD mtype)
        {
            if (mtype == MOD.INPUT_EQ)//channel eq paragetic
            {
                if (ctrEQ != null)
                    ctrEQ.UpdateEQ();
            }
            else if (mtype == MOD.INPUT_GEQ)//channel GEQ
            {
                if (ctrGEQ != null)
                    ctrGEQ.UpdateEQ();
            }
            else if (mtype == MOD.INPUT_EQ_BYP)//channel eq BYpass
            {
                if (ctrEQ != null)
                    ctrEQ.UpdateBypass();
            }
            else if (mtype == MOD.INPUT_GEQ_BYP)//channel GEQ Bypass
            {
                if (ctrGEQ != null)
                    ctrGEQ.UpdateBypass();
            }
            else if (mtype == MOD.INPUT_GAIN)//input gain
            {
                if (!isFocus)
                    return;
                ctrGain.UpdateGain();
            }
            else if (mtype == MOD.INPUT_DELAY || mtype == MOD.INPUT_DELAY_BYP)//imput delay
            {
                UpdateDelay();
            }
            else if (mtype == MOD.INPUT_MUTE || mtype == MOD.INPUT_PHASE)//iput mute, phase
            {
                UpdateButton();
            }
            else if (mtype == MOD.INPUT_STRIP || mtype == MOD.PEAK || mtype == MOD.ALL)
            {
                updateLINK();
                UpdateButton();
                UpdateName();

                if (ctrEQ != null)
                    ctrEQ.UpdateEQ();
                if (ctrGEQ != null)
                    ctrGEQ.UpdateEQ();
                ctrGain.UpdateGain();
                UpdateDelay();
                UpdateSource();
            }
            else if (mtype == MOD.INPUT_NAME)
            {
                UpdateName();
            }
            else if (mtype == MOD.UPDATE_LANGUAGE)
            {
                ThemeChange();
            }
            else if (mtype == MOD.INPUT_SELECTOR)
            {
                UpdateSource();
            }
        }
        private void UpdateName()
        {
            txtChname.Text = chName;
        }
        /// <summary>
        /// Pushes the link list into phase and mute, then shows the link state. The combo index is
        /// the stored link value, while the button only shows on or off through its Tag.
        /// </summary>
        private void UpdateButton()
        {
            ctrPhase.UpdateData(chLink);
            ctrMute.UpdateData(chLink);

            if (bLinkBox)
                cboLink.SelectedIndex = LinkValue;
            else
            {
                if (LinkValue > 0)//link
                    cmdLink.Tag = "delay_on";
                else
                    cmdLink.Tag = "delay_off";
            }
        }
        private void UpdateDelay()
        {
            if (DeviceModel.Input_Delay > 0)//delay exist
            {
                ctrDelay.updateDelayData();
            }
        }
        public int vuIN { get; set; }
        /// <summary>
        /// Reads both levels on the calling thread, then a background task hands each value to its
        /// meter through that meter's own Dispatcher.
        /// </summary>
        public void UpdateVU()
        {
            if (moddata.GroupID > 0)
                return;

            int HAval = DB.arrDevice[moddata.DeviceID].DSPlevel.HAlevel[moddata.chindex];
            int AFLval = DB.arrDevice[moddata.DeviceID].DSPlevel.INPUT_AFLlevel[moddata.chindex];
            Task.Factory.StartNew(() =>
            {
                ctrVUin.Dispatcher.Invoke(() => { ctrVUin.posvalue = HAval; });
                ctrVUafl.Dispatcher.Invoke(() => { ctrVUafl.posvalue = AFLval; });
            });
        }
        /// <summary>
        /// Passes one band change to whichever EQ panels exist. The parametric panel takes only the
        /// band; the graphic one also takes the command.
        /// </summary>
        public void UpdateEQ(int Band, kSt.EQ_CMD cmd)
        {
            if (ctrEQ != null)
                ctrEQ.UpdateEQ(Band);
            if (ctrGEQ != null)
                ctrGEQ.UpdateEQ(Band, cmd);
        }

        /// <summary>
        /// Re-reads the link list and hands the same array to every child control. Delay gets it
        /// only when the model has input delay.
        /// </summary>
        private void updateLINK()
        {
            chLink = MDSP.GetChannelLink(moddata);
            if (ctrEQ != null)
                ctrEQ.UpdateLink(chLink);
            if (ctrGEQ != null)
                ctrGEQ.UpdateLink(chLink);
            ctrGain.UpdateLink(chLink);
            ctrPhase.chLink = chLink;
            if (DeviceModel.Input_Delay > 0)
            {
                ctrDelay.UpdateLink(chLink);
            }
        }
        /// <summary>
        /// input_select is one-based, with zero meaning none. With four items, 4 selects index 3,
        /// while 0 or 5 clear the selection to -1.
        /// </summary>
        private void UpdateSource()
        {
            byte inputSel = 0;
            if (moddata.GroupID > 0)
                inputSel = DG.arrGroupDevice[moddata.GroupID].InputData[moddata.chindex].input_select;
            else
                inputSel = DB.arrDevice[moddata.DeviceID].InputData[moddata.chindex].input_select;

            if (inputSel > 0 && inputSel < cboSource.Items.Count + 1)
            {
                cboSource.SelectedIndex = inputSel - 1;
            }
            else
            {
                cboSource.SelectedIndex = -1;
            }
        }
        public event DSPcore.lib.ToolsCommand evnTools;
        /// <summary>
        /// Forwards a tools request from either EQ panel, using this editor's header instead of the
        /// one the child passed.
        /// </summary>
        private void ctrEQ_evnTools(kSt.tag_module_header hdr, kSt.MODULE_TYPE mod, kCMD cmd)
        {
            if(evnTools!=null)
                evnTools(moddata,mod,cmd);
        }
        /// <summary>
        /// The parametric change is sent to the device here before it is reported; the GEQ handler
        /// below only reports.
        /// </summary>
        private void ctrEQ_EvnChangeEQvalue(int evnBand, kSt.EQ_CMD paraChange)
        {
            MDSP.SEND_EQ(moddata, evnBand, paraChange);
            if (evnEQchange != null)
                evnEQchange(chLink, evnBand, paraChange);
        }
        private void ctrGEQ_EvnChangeEQvalue(kSt.tag_module_header hdr, kSt.EQ_CMD cmd, int Section)
        {
            if (evnEQchange != null)
                evnEQchange(chLink, Section, cmd);
        }

        private void ctrEQ_evnEQfile(int evnBand, kSt.EQ_CMD paraChange)
        {
            if (evnEQfile != null)
                evnEQfile(moddata, paraChange);
        }
        /// <summary>
        /// Runs on the timer tick. It stops the timer so it fires once per start, sends the gain,
        /// then reports it unless the link list is empty.
        /// </summary>
        private void SendGain(object sender, EventArgs e)
        {
            tmrGain.Stop();
            MDSP.GAIN_SEND(moddata);
            if (chLink.Length == 0)
                return;
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_GAIN);
        }
        private void ctrGain_evnGainChange(int[] link, kSt.MODULE_TYPE modType)
        {
            tmrGain.Start();
        }

        /// <summary>
        /// Phase, mute and delay changes are reported with this editor's chLink and a fixed module
        /// type, not with the arguments the child passed.
        /// </summary>
        private void ctrPhase_evnPhaseChange(int[] link, kSt.MODULE_TYPE modType)
        {
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_PHASE);
        }

        private void ctrMute_evnMuteChange(int[] link, kSt.MODULE_TYPE modType)
        {
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_MUTE);
        }
        /// <summary>
        /// Index 0 is NON LINK and index k is LINK k, with one entry per port pair: 8 ports give
        /// five items. This matches UpdateButton, which sets SelectedIndex to the stored link
        /// value.
        /// </summary>
        private void CreateLinkList()
        {
            int val = DeviceModel.Input_port / 2;
            cboLink.Items.Add("NON LINK");
            for (int i = 0; i < val; i++)
                cboLink.Items.Add("LINK " + (i + 1).ToString());
        }
        /// <summary>
        /// Sends the chosen link index, with the last flag false unlike the button path, and
        /// reports an INPUT_STRIP change. Nothing is sent when no item is selected.
        /// </summary>
        private void cboLink_DropDownClosed(object sender, EventArgs e)
        {
            if (cboLink.SelectedIndex < 0)
                return;

            MDSP.INPUT_LINK_PARAM(moddata, cboLink.SelectedIndex, false);
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_STRIP);
        }
        private void cmdLink_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the pair link; chindex + 1 names the channel whose settings the other takes.
            if (LinkValue > 0)
                MDSP.INPUT_LINK_PARAM(moddata, 0, true);
            else
                MDSP.INPUT_LINK_PARAM(moddata, moddata.chindex + 1, true);

            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_STRIP);
        }
        /// <summary>
        /// Analog inputs come first, then digital inputs only when the sub model is nonzero. List
        /// index i therefore maps to source number i + 1.
        /// </summary>
        private void CreateSourceList()
        {
            for (int i = 0; i < DeviceModel.input_port_analog; i++)
                cboSource.Items.Add("ANALOG " + (i + 1).ToString());

            if (subModel > 0)
                for (int i = 0; i < DeviceModel.input_port_digital; i++)
                    cboSource.Items.Add("Dante " + (i + 1).ToString());
        }
        private void cboSource_DropDownClosed(object sender, EventArgs e)
        {
            if (cboSource.SelectedIndex < 0)
                return;

            // Converted back to the one-based source number that UpdateSource expects when it
            // reads input_select.
            int sel = cboSource.SelectedIndex + 1;
            MDSP.INPUT_SOURCE(moddata, (byte)sel);
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_SELECTOR);
        }

        private void ctrDelay_evnDelayChange(int[] link, kSt.MODULE_TYPE modType)
        {
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_DELAY);
        }

        private void ctrDelay_evnBypassChange(int[] link, kSt.MODULE_TYPE modType)
        {
            if (evnDataChange != null)
                evnDataChange(chLink, kSt.MODULE_TYPE.INPUT_DELAY_BYP);
        }

        /// <summary>
        /// When the name box cannot take focus, focus is moved to the load button instead.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtChname.Focusable == false)
            {
                 cmdLoad.Focus();
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Leaving the box without pressing Enter shows the stored name again, which drops an
        /// unsent edit.
        /// </summary>
        private void txtChname_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateName();
        }

        /// <summary>
        /// Enter sends the name through INPUT_STRIP, moves focus away and then redisplays the name
        /// as stored.
        /// </summary>
        private void txtChname_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            MDSP.INPUT_STRIP(moddata, txtChname.Text);
            cmdLoad.Focus();
            UpdateName();
        }

        private void txtChname_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Up to six characters stay at 22. Above that the size starts at 18 and drops one
            // point per extra character: 7 characters give 18 and 10 give 15.
            if (txtChname.Text.Length > 6)
                txtChname.FontSize = 22 - (txtChname.Text.Length - 3);
            else
                txtChname.FontSize = 22;
        }

        /// <summary>
        /// Save and load go out through evnTools with module type REW and the matching command.
        /// </summary>
        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
                evnTools(moddata, kSt.MODULE_TYPE.REW, kCMD.SAVE_DATA);
        }

        /// <summary>
        /// Asks the listener to load data, then refreshes every part of this strip through the PEAK
        /// case and reports PEAK with the link list.
        /// </summary>
        private void cmdLoad_Click(object sender, RoutedEventArgs e)
        {
            if (evnTools != null)
                evnTools(moddata, kSt.MODULE_TYPE.REW, kCMD.LOAD_DATA);
            UpdateData(MOD.PEAK);
            if (evnDataChange != null)
                evnDataChange(chLink, MOD.PEAK);
        }

        public void ControlFocus()
        {
        }

        private void tbxCHnum_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
