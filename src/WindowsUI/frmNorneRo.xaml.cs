/*
 * Hosts the editor window for one device: an input panel plus a row of output panels whose count
 * depends on whether the first output is linked. Only the deviceID constructor sets anything in
 * motion, starting a DispatcherTimer whose tick first walks a start-up sequence: wait for the
 * scene load, build the input, build outputs one by one, fade in, then refresh and center. Once
 * that sequence is done, each tick reacts to scene changes, refreshes meters, checks device
 * response counters and runs one pending command. Callers queue commands through cmdUpdate, which
 * only sets fields that the tick consumes and clears. Tool commands from the panels are forwarded
 * through evnTools before the affected panel reloads, and a link change resends link numbers and
 * rebuilds the output row.
 */
using DSPcore.lib;
using DSP.Controls.Device;
using DSP.Controls.Themes;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmNorneRo.xaml
    /// </summary>
    public partial class frmNorneRo : Window
    {
        /// <summary>
        /// Device header handed to every panel; its DeviceID selects the entry read from the
        /// DSPdata arrays throughout.
        /// </summary>
        private kStruct.tag_module_header moddata;
        public int SceneLoaded;
        private bool frmLoaded;
        private kStruct.DstackModel subModel;
        /// <summary>
        /// Start-up stage; its default INIT holds the timer until the scene load completes.
        /// </summary>
        private StartSEQ SEQ;
        /// <summary>
        /// Scene counter last acted on; a rise of the device's SceneLoaded above it triggers the
        /// next build or refresh.
        /// </summary>
        private byte CurrentScene;
        /// <summary>
        /// Pending command set by cmdUpdate and cleared after a FINISH-stage tick; a second call
        /// before that tick overwrites the first.
        /// </summary>
        private IOside DSP_IOSIDE;
        private kStruct.MODULE_TYPE DSP_MODULE;
        private kStruct.DSP_Responce DSP_RES;
        /// <summary>
        /// Last seen response counters, starting at 0; a change against them marks new device data
        /// to show.
        /// </summary>
        private int tmpDeviceRES;
        private int tmpInputGainRES;
        /// <summary>
        /// The output count and targetOutput together decide when output building is complete.
        /// </summary>
        private int _CreateOutputCount;
        private int targetOutput;

        private DispatcherTimer UpdateCtrVU = new DispatcherTimer();
        private NorneRoOutputEditor[] ctrOutput = new NorneRoOutputEditor[0];
        private tag_Device_RES device_RES = new tag_Device_RES((byte)0);

        /// <summary>
        /// Sub-model byte of this device, read afresh on each access and used to size subModel and
        /// each output editor.
        /// </summary>
        private byte DstackModule
        {
            get { return DSPdata.arrDevice[moddata.DeviceID].DeviceDetail.SubModel; }
        }

        public frmNorneRo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the header only; no timer, panel events or theme are set up here.
        /// </summary>
        public frmNorneRo(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
        }

        public frmNorneRo(int deviceID)
        {
            InitializeComponent();
            // Kept transparent until the fade-in stage of the start-up sequence.
            Opacity = 0d;
            moddata.DeviceID = deviceID;
            moddata.chindex = 0;
            moddata.GroupID = 0;
            // Captured before LoadScene so the INIT stage can see the device's scene counter rise
            // past it once loading completes.
            CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
            Title = DSPdata.arrDevice[moddata.DeviceID].devName;
            ConnDSP.LoadScene(moddata.DeviceID);
            subModel = new kStruct.DstackModel(DstackModule);

            ctrInput.MousePosChanged += Grid_MouseDown;
            ctrInput.evnExit += FormHeader_evnExit;
            ctrInput.evnMinisize += FormHeader_evnMinisize;
            ctrInput.evnTools += cmd_evnTools;
            ctrInput.evnDataChange += cmd_evnDataChange;

            UpdateCtrVU.Tick += updateVU_Tick;
            // Interval in milliseconds from VUrate, truncated to int; for example 50 gives about
            // 20 ticks a second.
            UpdateCtrVU.Interval = new TimeSpan(0, 0, 0, 0, (int)kStruct.pgmConfig.VUrate);

            // Drops the window's own resources and applies the theme in force now; later changes
            // arrive through ThemeChange.
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            ThemeControl.evnThemeChangeX += ThemeChange;

            UpdateCtrVU.Start();
        }

        private void ThemeChange(ResourceDictionary theme)
        {
            // Only flags the change; UpdateRes reapplies the theme on a later tick, so this waits
            // until start-up reaches FINISH.
            DSP_MODULE = kStruct.MODULE_TYPE.THEME;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // UpdateFRM does nothing until this is set.
            frmLoaded = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timer and unsubscribing keeps ticks and theme changes from reaching the
            // closed window.
            UpdateCtrVU.Stop();
            ThemeControl.evnThemeChangeX -= ThemeChange;
        }

        private void updateVU_Tick(object sender, EventArgs e)
        {
            // Normal running: a new scene refreshes the whole form, then meters, then responses
            // and pending commands; any exception is caught and shown so later ticks keep running.
            if (SEQ == StartSEQ.FINISH)
            {
                try
                {
                    if (CurrentScene != DSPdata.arrDevice[moddata.DeviceID].SceneLoaded)
                    {
                        CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
                        UpdateFRM();
                    }
                    UpdateVU();
                    UpdateRes();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("frm NorneRo " + ex.Message);
                }
            }
            else if (SEQ == StartSEQ.INIT)
            {
                // Waits for the LoadScene request from the constructor to raise the device's scene
                // counter.
                if (DSPdata.arrDevice[moddata.DeviceID].SceneLoaded > CurrentScene)
                {
                    SEQ = StartSEQ.CreateINPUT;
                }
            }
            else if (SEQ == StartSEQ.CreateINPUT)
            {
                // Input building completes within this one tick; the wait value only marks the
                // stage while it runs.
                SEQ = StartSEQ.CreateINPUT_wait;
                ctrInput.CreateChannel(moddata);
                ctrInput.CreatePreset();
                SEQ = StartSEQ.CreateOUTPUT;
            }
            else if (SEQ == StartSEQ.CreateOUTPUT)
            {
                // Moves to the wait stage first so later ticks skip this branch while
                // CreateOutputCtr runs asynchronously; the CreateOutputCount setter advances the
                // stage.
                SEQ = StartSEQ.CREATEOUTPUT_wait;
                CreateOutputCtr();
            }
            else if (SEQ == StartSEQ.CreateOutput_Success)
            {
                // Fades the window from transparent to opaque over one second.
                SEQ = StartSEQ.UpdateFRM;
                DoubleAnimation fadeIn = new DoubleAnimation();
                fadeIn.From = 0d;
                fadeIn.To = 1d;
                fadeIn.Duration = TimeSpan.FromSeconds(1d);
                BeginAnimation(OpacityProperty, fadeIn);
            }
            else if (SEQ == StartSEQ.UpdateFRM && CurrentScene < DSPdata.arrDevice[moddata.DeviceID].SceneLoaded)
            {
                // CurrentScene was not advanced at INIT, so this passes on the next tick unless
                // the counter fell; after a link rebuild CurrentScene is 0, which also lets it
                // pass.
                SEQ = StartSEQ.FINISH;
                CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
                UpdateFRM();
                CenterScreen();
            }
        }

        private void CenterScreen()
        {
            // Centers on the primary screen; for a 1920-wide screen and an 800-wide window, Left
            // is 560.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2d;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2d;
        }

        private void UpdateRes()
        {
            // Snapshot of the pending command, taken before the counter checks and acted on in the
            // switch below.
            kStruct.MODULE_TYPE module = DSP_MODULE;

            if (DSP_MODULE == kStruct.MODULE_TYPE.NONE)
            {
                // The input gain counter is checked first and returns early, so a changed
                // RESupdate counter waits for the next tick; for example gain counter 4 to 5
                // refreshes only the input GAIN module.
                if (DSPdata.DeviceAr[moddata.DeviceID].Response.DevResInputGain != tmpInputGainRES)
                {
                    tmpInputGainRES = DSPdata.DeviceAr[moddata.DeviceID].Response.DevResInputGain;
                    UpdateData(IOside.Input, kStruct.MODULE_TYPE.GAIN);
                    return;
                }
                if (DSPdata.DeviceAr[moddata.DeviceID].Response.RESupdate != tmpDeviceRES)
                {
                    tmpDeviceRES = DSPdata.DeviceAr[moddata.DeviceID].Response.RESupdate;
                    // REScmd gives the module and side the device reported; UpdateData passes on
                    // only input-side ones.
                    kStruct.MODULE_TYPE modType = kStruct.ModuleTypeConverter(DSPdata.DeviceAr[moddata.DeviceID].REScmd);
                    IOside io = kStruct.IOsideModuleConverter(DSPdata.DeviceAr[moddata.DeviceID].REScmd);
                    UpdateData(io, modType);
                }
            }

            // RESPONSE and other values without a case are only cleared below.
            switch (module)
            {
                case kStruct.MODULE_TYPE.CLOSE:
                    // The timer stops first so no tick runs against the closing window.
                    UpdateCtrVU.Stop();
                    Close();
                    break;
                case kStruct.MODULE_TYPE.UPDATE:
                    UpdateFRM();
                    break;
                case kStruct.MODULE_TYPE.FOCUS:
                    Focus();
                    break;
                case kStruct.MODULE_TYPE.PRESET:
                    ctrInput.CreatePreset();
                    break;
                case kStruct.MODULE_TYPE.THEME:
                    // Same theme reapply as the constructor, then every panel redraws; the model
                    // name is set again since it follows the language setting.
                    Resources.Clear();
                    Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
                    if (kStruct.pgmConfig.Lang == kStruct.Language.Thai)
                    {
                        ctrInput.SubModelName = subModel.ModelNameTH;
                    }
                    else
                    {
                        ctrInput.SubModelName = subModel.ModelName;
                    }
                    ctrInput.ThemeChange();
                    for (byte i = 0; i < ctrOutput.Length; i++)
                    {
                        ctrOutput[i].ThemeChange();
                    }
                    break;
            }

            // Clearing makes each queued command run once.
            DSP_RES = kStruct.DSP_Responce.NONE;
            DSP_IOSIDE = IOside.none;
            DSP_MODULE = kStruct.MODULE_TYPE.NONE;
        }

        /// <summary>
        /// Queues a module command for the next FINISH-stage tick; the overloads differ only in
        /// also storing the side or a response.
        /// </summary>
        public void cmdUpdate(kStruct.MODULE_TYPE modType)
        {
            DSP_MODULE = modType;
        }

        public void cmdUpdate(kStruct.MODULE_TYPE modType, IOside IO)
        {
            DSP_IOSIDE = IO;
            DSP_MODULE = modType;
        }

        public void cmdUpdate(kStruct.DSP_Responce res)
        {
            DSP_RES = res;
            DSP_MODULE = kStruct.MODULE_TYPE.RESPONSE;
        }

        private int CreateOutputCount
        {
            get { return _CreateOutputCount; }
            set
            {
                _CreateOutputCount = value;
                // Reaching targetOutput ends output building, moving the stage on and setting the
                // progress bar to 80.
                if (_CreateOutputCount == targetOutput)
                {
                    SEQ = StartSEQ.CreateOutput_Success;
                    kStruct.ProcBar.Value = 80d;
                }
            }
        }

        private async void CreateOutputCtr()
        {
            // The backing field is reset directly so the setter's completion check does not fire;
            // if targetOutput is 0 no panel is built, the setter never runs and the stage stays
            // CREATEOUTPUT_wait.
            _CreateOutputCount = 0;
            // Per-panel progress step; StereoPort 6 gives 6 / 60 * 100 = 10.
            kStruct.ProcBar.TabValue = (double)(subModel.StereoPort / 60f * 100f);

            bool stereo = false;
            // A nonzero link on the first output selects the stereo layout with StereoPort panels;
            // otherwise there are OutputPort panels.
            if (DSPdata.arrDevice[moddata.DeviceID].OutputData[0].Link != 0)
            {
                targetOutput = subModel.StereoPort;
                stereo = true;
            }
            else
            {
                targetOutput = subModel.OutputPort;
            }

            // Resize keeps any existing editors up to the new length and leaves new slots null
            // until built.
            Array.Resize(ref ctrOutput, targetOutput);
            for (byte i = 0; i < targetOutput; i++)
            {
                // Awaited one at a time, so panels are added in channel order and count increments
                // never overlap.
                await CreateOutput(i, stereo);
            }
        }

        private async Task<bool> CreateOutput(byte i, bool stereo)
        {
            // The work runs on the thread pool, but the editor is created and added on the UI
            // thread through Dispatcher.Invoke, as WPF controls require; the count increment then
            // runs off the UI thread and may switch SEQ.
            await Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    ctrOutput[i] = new NorneRoOutputEditor(moddata, i, DstackModule, stereo);
                    ctrOutput[i].evnTools += cmd_evnTools;
                    stkOutput.Children.Add(ctrOutput[i]);
                });
                CreateOutputCount++;
                kStruct.ProcBar.INCtab();
            });
            return true;
        }

        private void UpdateData(IOside IO, kStruct.MODULE_TYPE modType)
        {
            // Output-side updates are ignored here; output panels refresh through cmd_evnTools or
            // UpdateFRM.
            if (IO == IOside.Input || IO == IOside.MIXER || IO == IOside.GENERATOR)
            {
                ctrInput.UpdateData(modType);
            }
        }

        private void UpdateFRM()
        {
            // Skips the refresh until Window_Loaded has run.
            if (!frmLoaded)
            {
                return;
            }

            if (kStruct.pgmConfig.Lang == kStruct.Language.Thai)
            {
                ctrInput.SubModelName = subModel.ModelNameTH;
            }
            else
            {
                ctrInput.SubModelName = subModel.ModelName;
            }

            txtDevName.Text = DSPdata.arrDevice[moddata.DeviceID].devName;
            // Reloads every module of each panel, stepping the progress bar once per panel before
            // finishing it.
            ctrInput.UpdateData(kStruct.MODULE_TYPE.ALL);
            kStruct.ProcBar.INCtab();
            for (byte i = 0; i < ctrOutput.Length; i++)
            {
                ctrOutput[i].UpdateData(kStruct.MODULE_TYPE.ALL);
                kStruct.ProcBar.INCtab();
            }
            kStruct.ProcBar.Finish();
        }

        private void UpdateVU()
        {
            ellStatus.Tag = DSPdata.arrDevice[moddata.DeviceID].dev_Mode == kStruct.DEV_MODE.ONLINE ? "online" : "offline";
            ctrInput.UpdateVU();
            // Every panel of the current layout (StereoPort or OutputPort of them); a slot still
            // being built is skipped.
            for (byte i = 0; i < ctrOutput.Length; i++)
            {
                ctrOutput[i]?.UpdateVU();
            }
        }

        private void FormHeader_evnExit()
        {
            Close();
        }

        private void FormHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        public event ToolsCommand evnTools;

        /// <summary>
        /// Forwards to the owner first, so the command leaves this window before the affected panel
        /// reloads its data.
        /// </summary>
        private void cmd_evnTools(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mod, kCOMMAND cmd)
        {
            evnTools?.Invoke(hdr, mod, cmd);

            // PASTE and RESET change stored settings, so only the touched module is refreshed;
            // chindex must index a built output panel.
            if (cmd == kCOMMAND.PASTE || cmd == kCOMMAND.RESET)
            {
                if (hdr.IOside == IOside.Input)
                {
                    UpdateData(IOside.Input, mod);
                }
                else if (hdr.IOside == IOside.Output)
                {
                    ctrOutput[hdr.chindex].UpdateData(mod);
                }
            }
            else if (cmd == kCOMMAND.RELOAD)
            {
                // RELOAD refreshes every panel.
                UpdateFRM();
            }
        }

        private void cmd_evnDataChange(int[] link, kStruct.MODULE_TYPE mod)
        {
            // Only LINK changes are handled; others return at once.
            if (mod != kStruct.MODULE_TYPE.LINK)
            {
                return;
            }

            // When link[0] is 0, outputs are paired with rising link numbers: with OutputPort 5,
            // channels 0 and 1 get 1, channels 2 and 3 get 2, and channel 4 gets none.
            if (link[0] == 0)
            {
                kStruct.tag_module_header hdr = new kStruct.tag_module_header(moddata.DeviceID, 0, 0, IOside.Output);
                byte linkNo = 0;
                for (byte ch = 0; ch < subModel.OutputPort; ch += 2)
                {
                    if (ch + 1 >= subModel.OutputPort)
                    {
                        break;
                    }
                    linkNo++;
                    hdr.chindex = ch;
                    ManageDSP.LINK_SEND(hdr, linkNo);
                    // Each send is followed by a pause on the calling thread, so 4 pairs take
                    // about 800 ms.
                    Thread.Sleep(100);
                    hdr.chindex = ch + 1;
                    ManageDSP.LINK_SEND(hdr, linkNo);
                    Thread.Sleep(100);
                }
            }
            else
            {
                kStruct.tag_module_header hdr = new kStruct.tag_module_header(moddata.DeviceID, 0, 0, IOside.Output);
                // Otherwise every output gets link number 0, with 30 ms between sends.
                for (byte ch = 0; ch < subModel.OutputPort; ch++)
                {
                    hdr.chindex = ch;
                    ManageDSP.LINK_SEND(hdr, (byte)0);
                    Thread.Sleep(30);
                }
            }

            // Clears the row, zeroes CurrentScene so the UpdateFRM stage passes at once, and
            // rebuilds the panels through the normal sequence, which fades the window in again.
            stkOutput.Children.Clear();
            CurrentScene = 0;
            SEQ = StartSEQ.CREATEOUTPUT_wait;
            CreateOutputCtr();
        }

        /// <summary>
        /// Start-up stages in the order the timer tick walks them; INIT is 0, so a new window
        /// starts there.
        /// </summary>
        private enum StartSEQ : byte
        {
            INIT = 0,
            CreateINPUT = 1,
            CreateINPUT_wait = 2,
            CreateOUTPUT = 3,
            CREATEOUTPUT_wait = 4,
            CreateOutput_Success = 5,
            UpdateFRM = 6,
            FINISH = 7,
        }
    }
}
