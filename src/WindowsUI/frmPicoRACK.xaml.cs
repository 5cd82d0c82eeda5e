/*
 * Edits one DSP device, or a group of devices when GroupID is above zero, in a window that builds
 * one editor control per input and output channel. Construction reads the model data, then creates
 * the channel controls from background threads; each control is actually built on the UI
 * dispatcher and counted as it finishes. A single DispatcherTimer runs the StartSEQ startup chain
 * until the form is filled. After that it refreshes VU meters and polls the device response
 * counters. Pending commands reach the timer through the shared DSP_MODULE field, set by cmdUpdate
 * or a theme change. Routing and port views are built lazily on first tab focus, and channel
 * events fan out to linked channels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DSPcore;
using DSPcore.lib;
using static DSPcore.lib.kStruct;
using System.Threading;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Window1.xaml 的互動邏輯
    /// </summary>
    public partial class frmPicoRACK : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the window without device data. The timer is wired, but InitialData and CreateCH
        /// are never called, so both channel counts stay zero and no channel controls exist.
        /// </summary>
        public frmPicoRACK()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's b-prefixed properties. These are
            // plain auto-properties, so every change is announced through OnPropertyChanged by
            // name.
            this.DataContext = this;
            UpdateCtrVU.Tick += new EventHandler(updateVU_Tick);
            // The interval is pgmConfig.VUrate milliseconds, truncated to an int; for example,
            // 100.7 gives a 100 ms tick.
            UpdateCtrVU.Interval = new TimeSpan(0, 0, 0, 0, (int)pgmConfig.VUrate);
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is passed. Every call in
        /// this window passes the property name explicitly, because the properties have no setters
        /// that raise the event themselves.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region Change Language
        /// <summary>
        /// The window starts fully transparent and only becomes visible when the first UpdateFRM
        /// fades it in. The order matters: moddata must be set before InitialData, which looks up
        /// the model from it, and InitialData must run before CreateCH, which needs InputNum and
        /// OutputNum.
        /// </summary>
        public frmPicoRACK(tag_module_header hdr)
        {
            InitializeComponent();
            this.DataContext = this;
            this.Opacity = 0;
            moddata = hdr;
            InitialData();
            CreateCH();

            if (hdr.GroupID == 0)
            {
                // A single device snapshots its scene counter and then asks for the scene.
                // StartUPProgress treats a counter above this snapshot as "scene loaded".
                CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
                ConnDSP.LoadScene(moddata.DeviceID);
            }
        }

        /// <summary>
        /// Identifies the edited target. When GroupID is above zero, data comes from ManageGroup by
        /// GroupID; otherwise it comes from DSPdata by DeviceID.
        /// </summary>
        public tag_module_header moddata;

        int InputNum;
        int OutputNum;

        /// <summary>
        /// Reads input_select of the first input entry. The parallel and bridge click handlers
        /// write 1 (normal), 2 (parallel) or 3 (bridge) there, and UpdateHeader maps the same codes
        /// back to the checkboxes.
        /// </summary>
        byte inp_sel
        {
            get
            {
                if (moddata.GroupID > 0)
                    return ManageGroup.arrGroupDevice[moddata.GroupID].InputData[0].input_select;
                else
                    return DSPdata.arrDevice[moddata.DeviceID].InputData[0].input_select;
            }
        }
        public string bInput1Tabstr { get; set; }
        public string bInput2Tabstr { get; set; }
        public string bOutput1Tabstr { get; set; }
        public string bOutput2Tabstr { get; set; }
        public string bOutput3Tabstr { get; set; }
        public string bOutput4Tabstr { get; set; }
        public string bPortTabstr { get; set; }
        public string bRoutingTabstr { get; set; }
        public string bHeaderType { get; set; }

        /// <summary>
        /// Set once in InitialData. It decides tab captions, which tabs exist, the header boxes and
        /// the preset display.
        /// </summary>
        Device_Model DeviceModel;
        // Update Button, Tab, and other languages
        private void UpdateLang()
        {

            // Captions are looked up in the merged theme dictionary, so this must run after
            // InitialData or UpdateRes has merged the current theme. A resource that is not a
            // string yields null through the "as" cast.
            if (moddata.GroupID > 0)
                bHeaderType = FindResource("pdeTypeGroup") as string;
            else
                bHeaderType = FindResource("pdeTypeDevice") as string;

            // Stereo-linked inputs give both input tabs the same caption; otherwise each tab gets
            // its own numbered caption. The output tabs follow the same choice, using
            // pdeOutput1..4 when linked and pdeOutputTab1..4 when not.
            if (DeviceModel.StereoLinkInput > 0)
            {
                bInput1Tabstr = FindResource("pdeInputTab") as string;
                bInput2Tabstr = FindResource("pdeInputTab") as string;
            }
            else
            {
                bInput1Tabstr = FindResource("pdeInputTab1") as string;
                bInput2Tabstr = FindResource("pdeInputTab2") as string;
            }

            //Output Tab
            if (DeviceModel.StereoLinkOutput > 0)
            {
                bOutput1Tabstr = FindResource("pdeOutput1") as string;
                bOutput2Tabstr = FindResource("pdeOutput2") as string;
                bOutput3Tabstr = FindResource("pdeOutput3") as string;
                bOutput4Tabstr = FindResource("pdeOutput4") as string;

            }
            else
            {
                bOutput1Tabstr = FindResource("pdeOutputTab1") as string;
                bOutput2Tabstr = FindResource("pdeOutputTab2") as string;
                bOutput3Tabstr = FindResource("pdeOutputTab3") as string;
                bOutput4Tabstr = FindResource("pdeOutputTab4") as string;
            }

            bPortTabstr = FindResource("pdePortTAB") as string;
            bRoutingTabstr = FindResource("pdeRoutingTAB") as string;




            // Each caption is announced separately so the bound tab headers pick up the new
            // language.
            OnPropertyChanged("bHeaderType");

            OnPropertyChanged("bInput1Tabstr");
            OnPropertyChanged("bInput2Tabstr");

            OnPropertyChanged("bOutput1Tabstr");
            OnPropertyChanged("bOutput2Tabstr");
            OnPropertyChanged("bOutput3Tabstr");
            OnPropertyChanged("bOutput4Tabstr");

            OnPropertyChanged("bPortTabstr");
            OnPropertyChanged("bRoutingTabstr");

        }
        #endregion
        #region Set Value

        /// <summary>
        /// The parallel and bridge boxes default to visible. AddNewTabs hides both only for the
        /// model whose ID is 112.
        /// </summary>
        public bool bInput { get; set; }
        public bool bParallelBox { get; set; } = true;
        public bool bBridgeBox { get; set; } = true;
        public bool bDSPfunction { get; set; }
        public bool bLinkBox { get; set; }


        public bool bTabInput1 { get; set; }
        public bool bTabInput2 { get; set; }
        public bool bTabOutput1 { get; set; }
        public bool bTabOutput2 { get; set; }
        public bool bTabOutput3 { get; set; }
        public bool bTabOutput4 { get; set; }
        public bool bTabPort { get; set; }
        public bool bTabRouting { get; set; }
        public string bHeaderTab { get; set; }
        public double tabWidth { get; set; }

        /// <summary>
        /// The primary screen size is captured when the window is created. It later caps MinWidth
        /// and is used for vertical centering.
        /// </summary>
        double screenWidth = SystemParameters.PrimaryScreenWidth;
        double screenHeight = SystemParameters.PrimaryScreenHeight;

        /// <summary>
        /// The only timer in the window, and it fires on the UI thread. That lets its handlers
        /// touch controls directly, both during the startup sequence and for meters and responses
        /// afterwards.
        /// </summary>
        DispatcherTimer UpdateCtrVU = new System.Windows.Threading.DispatcherTimer();
        public string bFrmTitle { get; set; } = "DSPico Editor";
        /// <summary>
        /// Both arrays start empty and CreateCH resizes them to the port counts. Slots are filled
        /// asynchronously by index, so a slot can be null until the creation counters reach their
        /// totals.
        /// </summary>
        Device.PicoRackEditor[] ctrOutput = new Device.PicoRackEditor[0];
        Device.PicoRackInputEditor[] ctrInput = new Device.PicoRackInputEditor[0];

        #endregion
        #region Initial
        /// <summary>
        /// Wires the timer, reads the model and its port counts, and replaces the window resources
        /// with the current theme. It then subscribes to theme changes, which Window_Closing
        /// removes, and sets the captions.
        /// </summary>
        private void InitialData()
        {
            UpdateCtrVU.Tick += new EventHandler(updateVU_Tick);
            UpdateCtrVU.Interval = new TimeSpan(0, 0, 0, 0, (int)pgmConfig.VUrate);

            DeviceModel = DSPdata.GETmodelData(moddata);
            bool i = DeviceModel.SubModelEnable > 0;
            InputNum = DeviceModel.Input_port;
            OutputNum = DeviceModel.Output_port;
            // Clearing before merging leaves exactly one theme dictionary, so FindResource
            // resolves against the current theme.
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
            Themes.ThemeControl.evnThemeChangeX += new Themes.ThemeControl.ThemeChange(ThemeChange);
            UpdateLang();
        }

        /// <summary>
        /// Phantom_Power builds use a different preset button tag and black header boxes. Starting
        /// the timer here begins the startup polling in StartUPProgress.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (kStruct.OEMid == OEMname.Phantom_Power)
            {
                cmdPreset.Tag = "phantom_save";
                borLink.Background = Brushes.Black;
                borParallel.Background = Brushes.Black;
                borBridge.Background = Brushes.Black;
            }
            UpdateCtrVU.Start();
            
            kStruct.ProcBar.INCtab();
        }

        /// <summary>
        /// Built once, on the first focus of the routing tab; later focuses return early. A routing
        /// view needs at least one input and one output. Outer listeners are told ROUTING_POINTS
        /// OPEN before the view is built.
        /// </summary>
        async void CreateRouting()
        {
            if (DeviceRouting != null)
                return;

            if (InputNum > 0 && OutputNum > 0)
            {
                if (evnTools != null)
                    evnTools(moddata, MODULE_TYPE.ROUTING_POINTS, kCOMMAND.OPEN);


                // The work is handed straight back to the dispatcher, so the view is still created
                // on the UI thread. The await only lets this handler return first. The progress
                // bar gets two ticks and then finishes.
                await Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        DeviceRouting = new Device.RoutingView(moddata);
                        DeviceRouting.evnEdit += new Device.RoutingView.EventTransfer(routingEdit);
                        DeviceRouting.evnConnectChange += new Device.RoutingView.EventTransfer(RoutingConnectChange);
                        grdRouting.Children.Add(DeviceRouting);
                        kStruct.ProcBar.INCtab();
                        DeviceRouting.UpdateDSPdata();
                        kStruct.ProcBar.INCtab();
                        kStruct.ProcBar.Finish();
                    });
                });
            }
        }

        /// <summary>
        /// Built once, on the first focus of the port tab, and only if the model has any analog or
        /// digital input or output port. Finish runs after the await, once the view has been added
        /// to grdPort.
        /// </summary>
        async void CreatePort()
        {
            if (DevicePortView != null)
                return;

            if (DeviceModel.input_port_analog > 0 || DeviceModel.input_port_digital > 0
                || DeviceModel.output_port_analog > 0 || DeviceModel.output_port_digital > 0)
            {
                if (evnTools != null)
                    evnTools(moddata, MODULE_TYPE.IO_PORT, kCOMMAND.OPEN);

                await Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        DevicePortView = new DSP.Controls.Device.PortView(moddata);
                        grdPort.Children.Add(DevicePortView);
                    });
                });
                kStruct.ProcBar.Finish();
            }
        }

        /// <summary>
        /// Restarts meter polling and advances the progress bar when an animation this handler is
        /// attached to completes.
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            UpdateCtrVU.Start();
            kStruct.ProcBar.INCtab();
        }

        #region Start up
        /// <summary>
        /// Startup stages stored in SEQ; the default is Initail. The path taken is: Initail, then
        /// CreateChannel_E once every channel exists, then AddFRM_S and AddFRM_E around AddNewTabs,
        /// then StartFrm and WaitingScene, then UpdatetingFrm, then Success, which UpdateFRM sets
        /// the first time it completes.
        /// </summary>
        enum StartSEQ :byte { Initail = 0, WindowsLoaded, CreateChannel_E, AddFRM_S, AddFRM_E, StartFrm, UpdateFrm, UpdatetingFrm, Success, WaitingScene}

        /// <summary>
        /// Parks the sequence in WaitingScene. Later ticks move on once the scene has loaded, or at
        /// once for a group.
        /// </summary>
        public void StartUP()
        {
            SEQ = StartSEQ.WaitingScene;
            kStruct.ProcBar.INCtab();
        }

        /// <summary>
        /// Only records the request. The next timer tick in UpdateRes reloads the theme and
        /// captions and refreshes every channel, and that happens only once SEQ is Success and no
        /// scene wait is active.
        /// </summary>
        private void ThemeChange(ResourceDictionary theme)
        {
            DSP_MODULE = MODULE_TYPE.UPDATE_LANGUAGE;
        }
        /// <summary>
        /// Hides the status light for groups. Inputs are created one after another on a single
        /// thread. Outputs are split between two threads: with 8 outputs, halfCH is 4, so t1 builds
        /// 0-3 and t2 builds 4-7; with 3 outputs, t1 builds 0 and t2 builds 1-2. Each creation
        /// marshals onto the dispatcher, so the threads only order the work and slots fill by
        /// index, not in completion order.
        /// </summary>
        private void CreateCH()
        {
            if (moddata.GroupID > 0)
                ellStatus.Visibility = System.Windows.Visibility.Collapsed;
            else
                ellStatus.Visibility = System.Windows.Visibility.Visible;

            if (InputNum > 0)
            {
                // The array is sized before any thread writes into it, so each index written by
                // CreateInputChannel already exists.
                Array.Resize(ref ctrInput, InputNum);
                Thread t = new Thread(async () =>
                {
                    for (int i = 0; i < InputNum; i++)
                    {
                        await CreateInputChannel(i);
                    }
                });

                t.Start();
            }

            if (OutputNum > 0)
            {
                int halfCH = OutputNum / 2;
                Array.Resize(ref ctrOutput, OutputNum);
                Thread t1 = new Thread(async () =>
                {
                    for (int i = 0; i < halfCH; i++)
                    {
                        await CreateOutputChannel(i);
                    }
                });
                t1.Start();

                Thread t2 = new Thread(async () =>
                {
                    for (int i = halfCH; i < OutputNum; i++)
                    {
                        await CreateOutputChannel(i);
                    }
                });
                t2.Start();
            }


        }

        /// <summary>
        /// Every increment rechecks both totals. When inputs and outputs are both complete, SEQ
        /// becomes CreateChannel_E, which the next tick picks up. Increments run inside
        /// Dispatcher.Invoke, so they happen one at a time on the UI thread. If both counts are
        /// zero, no increment occurs and this setter never runs.
        /// </summary>
        private int CreateInputCount
        {
            get { return _CreateInputCount; }
            set { _CreateInputCount = value;

                if (_CreateInputCount == InputNum && _CreateOutputCount == OutputNum)
                {
                    SEQ = StartSEQ.CreateChannel_E;
                }

            }
        }
        private int CreateOutputCount
        {
            get { return _CreateOutputCount; }
            set
            {
                _CreateOutputCount = value;

                if(_CreateOutputCount == OutputNum && _CreateInputCount == InputNum)
                {
                    SEQ = StartSEQ.CreateChannel_E;
                }


            }
        }

        /// <summary>
        /// Builds the input editor for channel ch on the UI thread, gives it a header of DeviceID,
        /// ch, GroupID and Input, and wires its data, EQ and tools events back to this window. It
        /// advances the progress bar twice and then counts itself as created. The result is always
        /// true once the dispatcher work has finished.
        /// </summary>
        private async Task<bool> CreateInputChannel(int ch)
        {


            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    ctrInput[ch] = new Device.PicoRackInputEditor();
                    kStruct.ProcBar.INCtab();
                    ctrInput[ch].CreateChannel(new tag_module_header(moddata.DeviceID, ch, moddata.GroupID,
                        IOside.Input));
                    ctrInput[ch].evnDataChange += new Device.PicoRackInputEditor.ctrDataChange(InputDataChange);
                    ctrInput[ch].evnEQchange += new Device.PicoRackInputEditor.ctrEQdataChange(InputEQchange);
                    ctrInput[ch].evnTools += new DSPcore.lib.ToolsCommand(cmd_evnTools);
                    kStruct.ProcBar.INCtab();                
                    CreateInputCount += 1;
                });
            });
            return true;
        }
        /// <summary>
        /// Same as the input version, with an Output header. It also forwards each channel's save
        /// and load requests through SaveCHfile and LoadCHfile.
        /// </summary>
        private async Task<bool> CreateOutputChannel(int ch)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    ctrOutput[ch] = new Device.PicoRackEditor();
                    kStruct.ProcBar.INCtab();
                    ctrOutput[ch].CreateChannel(new tag_module_header(moddata.DeviceID, ch, moddata.GroupID,
                        IOside.Output));
                    ctrOutput[ch].evnEQchange += new Device.PicoRackEditor.ctrEQdataChange(Output_evnEQchange);
                    ctrOutput[ch].evnDataChange += new Device.PicoRackEditor.ctrDataChange(OutputDataChange);
                    ctrOutput[ch].evnSave += new Device.PicoRackEditor.CtrFileSaveLoad(SaveCHfile);
                    ctrOutput[ch].evnLoad += new Device.PicoRackEditor.CtrFileSaveLoad(LoadCHfile);
                    ctrOutput[ch].evnTools += new DSPcore.lib.ToolsCommand(cmd_evnTools);
                    kStruct.ProcBar.INCtab();
                    CreateOutputCount += 1;
                });
            });
            return true;
        }

        /// <summary>
        /// Places the controls two per tab: inputs 0-1 and 2-3, outputs 0-1, 2-3, 4-5 and 6-7,
        /// showing each tab that receives a control. Channels past those slots are not placed. It
        /// then decides the routing, port and DSP header areas, focuses the first tab and marks
        /// AddFRM_E for the next tick.
        /// </summary>
        private void AddNewTabs()

        {
            // For example, a model with no inputs and two outputs hides the header tab strip,
            // since everything fits on one output tab.
            if (InputNum == 0 && OutputNum <= 2)
            {
                bHeaderTab = "hidden"; OnPropertyChanged("bHeaderTab");
                kStruct.ProcBar.INCtab();
            }
            
            for (int i = 0; i < InputNum; i++)
            {
                if (i < 2)
                {
                    stkInput.Children.Add(ctrInput[i]);
                    bTabInput1 = true;
                }
                else if (i < 4)
                {
                    stkInput34.Children.Add(ctrInput[i]);
                    bTabInput2 = true;
                }
                kStruct.ProcBar.INCtab();
            }


            //Output   
            for (int i = 0; i < OutputNum; i++)
            {
                if (i < 2)
                {
                    stkOutput12.Children.Add(ctrOutput[i]);
                    bTabOutput1 = true;
                }

                else if (i < 4)
                {
                    stkOutput34.Children.Add(ctrOutput[i]);
                    bTabOutput2 = true;
                }
                else if (i < 6)
                {
                    stkOutput56.Children.Add(ctrOutput[i]);
                    bTabOutput3 = true;
                }
                else if (i < 8)
                {
                    stkOutput78.Children.Add(ctrOutput[i]);
                    bTabOutput4 = true;
                }
                kStruct.ProcBar.INCtab();
            }
            
            OnPropertyChanged("bTabInput1");
            OnPropertyChanged("bTabInput2");

            OnPropertyChanged("bTabOutput1");
            OnPropertyChanged("bTabOutput2");
            OnPropertyChanged("bTabOutput3");
            OnPropertyChanged("bTabOutput4");

            // The routing tab appears only for models with a matrix.
            if (DeviceModel.Matrix > 0)
                bTabRouting = true;
            else
                bTabRouting = false;

            OnPropertyChanged("bTabRouting");

            // The port tab is decided only for single devices. A group keeps the default false.
            if (moddata.GroupID == 0)
            {
                if (DeviceModel.input_port_analog > 0 || DeviceModel.input_port_digital > 0
                || DeviceModel.output_port_analog > 0 || DeviceModel.output_port_digital > 0)
                    bTabPort = true;
                else
                    bTabPort = false;

            }


            OnPropertyChanged("bTabPort");
            kStruct.ProcBar.INCtab();

            cmdHdr.maxButton = CMDButtonType.Visible;


            // Models other than PicoRACK show the DSP function area. With at most two outputs, the
            // header tab strip is hidden, and the link box is shown unless SelInputSource is 1.
            if (DeviceModel.DeviceTYPE != Device_TYPE.PicoRACK)//Pico DSP
            {
                bDSPfunction = true;
                OnPropertyChanged("bDSPfunction");
                
                if (OutputNum > 2)
                    bLinkBox = false;
                else
                {
                    if (DeviceModel.SelInputSource != 1) bLinkBox = true;
                    bHeaderTab = "hidden"; OnPropertyChanged("bHeaderTab");

                    OnPropertyChanged("bLinkBox");
                }

                // Models whose ID is 112 hide both the parallel and the bridge checkboxes.
                if (DeviceModel.ID == 112)
                {
                    bParallelBox = false;
                    bBridgeBox = false;

                    OnPropertyChanged("bParallelBox");
                    OnPropertyChanged("bBridgeBox");
                }

            }
            kStruct.ProcBar.INCtab();
            // Focusing a tab fires its GotFocus handler, which in turn focuses the first channel
            // control on that tab.
            if (InputNum > 0)
                tabIN12.Focus();
            else
            {
                if (OutputNum > 0)
                    tab12.Focus();
            }


            SEQ = StartSEQ.AddFRM_E;



        }

        /// <summary>
        /// Runs once per tick until Success and advances at most one stage per call, so startup
        /// takes several ticks. In WaitingScene, a single device waits until its scene counter
        /// passes the snapshot; a group goes straight to UpdateFRM.
        /// </summary>
        private void StartUPProgress()
        {
            if(moddata.GroupID ==0)
            {
                // SceneLoaded stays true once set. For example, with a snapshot of 3, the first
                // tick that sees SceneLoaded at 4 releases the wait.
                if(CurrentScene < DSPdata.arrDevice[moddata.DeviceID].SceneLoaded)
                {
                    SceneLoaded = true;
                }
            }
            if (SEQ == StartSEQ.WaitingScene)
            {
                if(SceneLoaded)
                {
                    DSPsceneloadWait = false;
                    SEQ = StartSEQ.UpdatetingFrm;
                    UpdateFRM();
                } 

                if(moddata.GroupID > 0)
                {
                    SEQ = StartSEQ.UpdatetingFrm;
                    UpdateFRM();
                }
                    
            }
            else if (SEQ == StartSEQ.CreateChannel_E)//2
            {
                SEQ = StartSEQ.AddFRM_S;
                AddNewTabs();
            }
            else if (SEQ == StartSEQ.AddFRM_E)//4
            {
                SEQ = StartSEQ.StartFrm;
                StartUP();
            }
        }

        #endregion
        #endregion

        #region Update VU
        /// <summary>
        /// Before Success it only advances startup. After Success, while a scene wait is armed, it
        /// watches the device scene counter instead of drawing meters. When the counter changes it
        /// refreshes the whole form; otherwise it gives up after a fixed number of ticks. When no
        /// wait is armed it draws meters and then handles responses.
        /// </summary>
        void updateVU_Tick(object sender, EventArgs e)
        {
            if (SEQ == StartSEQ.Success)
            {
                if(DSPsceneloadWait)
                {
                    if (CurrentScene != DSPdata.arrDevice[moddata.DeviceID].SceneLoaded)
                    {
                        // The new counter becomes the snapshot before UpdateFRM runs, and
                        // UpdateFRM itself takes the snapshot again at its end.
                        CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
                        UpdateFRM();
                        if (LoadDevicePresetFinish)
                        {
                            kStruct.ProcBar.Finish();
                            LoadDevicePresetFinish = false;
                        }
                        DSPsceneloadWait = false;
                        LoadWaitCount = 0;
                    }
                    else
                    {
                        // LoadWaitCount starts at 0 and rises by one per waiting tick, so the
                        // timeout fires on the 52nd tick, when the count is 51. With a 100 ms
                        // interval that is about 5.2 seconds. On timeout the form is not
                        // refreshed, but a pending preset progress bar is still finished.
                        if (LoadWaitCount > 50)
                        {
                            DSPsceneloadWait = false;
                            if (LoadDevicePresetFinish)
                            {
                                kStruct.ProcBar.Finish();
                                LoadDevicePresetFinish = false;
                            }

                            LoadWaitCount = 0;
                        }
                        else
                        {
                            LoadWaitCount += 1;
                        }
                        
                    }
                    

                }
                else
                {

                    // RESupdate is set while UpdateRes is applying a change, and the tick skips
                    // meters and responses while it is set.
                    if (RESupdate) return;

                    UpdateVU();
                    UpdateRes();
                }

            }
            else
            {
                StartUPProgress();
            }
        }

        /// <summary>
        /// False until the first UpdateFRM completes, then true. While false, UpdateFRM advances
        /// the progress bar per channel; once true, UpdateVU may call StateBlink.
        /// </summary>
        public bool StartingUP;
        Device.RoutingView DeviceRouting;
        Device.PortView DevicePortView;
        byte CurrentScene;
        StartSEQ SEQ;

        /// <summary>
        /// Last seen values of the device response counters. They start at 0, so a nonzero counter
        /// at the first poll triggers one refresh.
        /// </summary>
        int tmpDeviceRES;
        int tmpInputGainRES;

        bool RESupdate;
        private int LoadWaitCount;

        /// <summary>
        /// Last blink state and lag shown. StateBlink compares against these so the bindings are
        /// only notified on change.
        /// </summary>
        BlinkState tmpBlink;
        int tmpLag;
        int DSP_CHANNEL;
        IOside DSP_IOSIDE;
        /// <summary>
        /// A pending command posted by cmdUpdate or ThemeChange. UpdateRes consumes it and resets
        /// it to NONE on the next poll.
        /// </summary>
        MODULE_TYPE DSP_MODULE = MODULE_TYPE.NONE;
        DSP_Responce DSP_RES = DSP_Responce.NONE;
        /// <summary>
        /// True while waiting for a scene change after a preset load, a bank recall or a
        /// device-name click. While it is set, ticks neither draw meters nor poll responses.
        /// </summary>
        bool DSPsceneloadWait;
        bool SceneLoaded;
        /// <summary>
        /// Reentrancy guard for UpdateFRM. A nested call returns at once.
        /// </summary>
        bool Updating;
        private int _CreateInputCount;
        private int _CreateOutputCount;

        /// <summary>
        /// StateBlink errors are swallowed so meter updates still run. With no input tabs every
        /// output meter refreshes. Otherwise only the pair on the selected tab refreshes, matching
        /// the two-channels-per-tab layout; with an odd count the last tab holds one channel.
        /// </summary>
        private void UpdateVU()
        {
            try
            {
                // StateBlink runs only after startup and only for single devices, since a group
                // has no single device link state.
                if (StartingUP)
                {
                    if (moddata.GroupID == 0)
                        StateBlink();
                }
            }
            catch (Exception)
            {
            }

            if (InputNum == 0)
            {
                for (int i = 0; i < OutputNum; i++)
                {
                    ctrOutput[i].UpdateVU();
                }
            }
            else
            {
                // Only one branch runs per tick, and it matches the selected tab. The routing and
                // port views may not exist yet, because they are built on first focus.
                if (tabIN12.IsSelected)
                {
                    ctrInput[0].UpdateVU();
                    if (InputNum > 1) ctrInput[1].UpdateVU();
                }
                else if (tabIN34.IsSelected)
                {
                    ctrInput[2].UpdateVU();
                    if (InputNum > 3) ctrInput[3].UpdateVU();
                }
                else if (tab12.IsSelected)
                {
                    ctrOutput[0].UpdateVU();
                    if (OutputNum > 1) ctrOutput[1].UpdateVU();
                }
                else if (tab34.IsSelected)
                {
                    ctrOutput[2].UpdateVU();
                    if (OutputNum > 3) ctrOutput[3].UpdateVU();
                }
                else if (tab56.IsSelected)
                {
                    ctrOutput[4].UpdateVU();
                    if (OutputNum > 5) ctrOutput[5].UpdateVU();
                }
                else if (tab78.IsSelected)
                {
                    ctrOutput[6].UpdateVU();
                    if (OutputNum > 7) ctrOutput[7].UpdateVU();
                }
                else if (tabRouting.IsSelected)
                {
                    if (DeviceRouting != null)
                        DeviceRouting.UpdateVU();
                }
                else if (tabPort.IsSelected)
                {
                    DevicePortView?.UpdateVU();
                }
            }




        }

        /// <summary>
        /// If no command is pending and the input gain counter has changed, every input refreshes
        /// its gain, and the method returns so the rest waits for the next tick. Otherwise it
        /// applies the pending command, clears it, and compares the device response counter. On a
        /// change it decodes REScmd into a module type and a side, then refreshes that channel and
        /// its linked channels.
        /// </summary>
        private void UpdateRes()
        {
            // The command is copied before the pending fields are cleared below. Only the last
            // cmdUpdate before a tick survives, because each call overwrites the previous one.
            MODULE_TYPE tmpRESType = DSP_MODULE;

            if ((DSP_MODULE == MODULE_TYPE.NONE) && (DSPdata.DeviceAr[moddata.DeviceID].Response.DevResInputGain != tmpInputGainRES))
            {
                tmpInputGainRES = DSPdata.DeviceAr[moddata.DeviceID].Response.DevResInputGain;
                    for (int i = 0; i < InputNum; i++)
                    {
                        ctrInput[i].UpdateData(MODULE_TYPE.INPUT_GAIN);
                    }
                return;
            }

            switch (tmpRESType)
            {
                case MODULE_TYPE.EXIT:
                    // RESupdate is set before Close so any further tick returns at once.
                    RESupdate = true;
                    UpdateCtrVU.Stop();
                    this.Close();
                    break;
                case MODULE_TYPE.HEADER_NAME:
                    RESupdate = true;
                    UpdateFRM();
                    RESupdate = false;
                    break;
                case MODULE_TYPE.OPEN:
                    this.Activate();
                    break;
                case MODULE_TYPE.UPDATE_LANGUAGE:
                    // A language or theme switch re-merges the current theme first, so UpdateLang
                    // resolves the new captions before every channel is refreshed.
                    RESupdate = true;
                    this.Resources.Clear();
                    this.Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);
                    UpdateLang();
                    UpdateData(tmpRESType);
                    RESupdate = false;
                    break;
            }
            DSP_RES = DSP_Responce.NONE;
            DSP_IOSIDE = IOside.DSP;
            DSP_MODULE = MODULE_TYPE.NONE;

            // The counter is compared for inequality, so any change, including wrap-around, counts
            // as a new response.
            if (DSPdata.DeviceAr[moddata.DeviceID].Response.RESupdate != tmpDeviceRES)
            {
                RESupdate = true;
                tmpDeviceRES = DSPdata.DeviceAr[moddata.DeviceID].Response.RESupdate;
                MODULE_TYPE cmd = kStruct.ModuleTypeConverter(DSPdata.DeviceAr[moddata.DeviceID].REScmd);
                IOside IO = kStruct.IOsideModuleConverter(DSPdata.DeviceAr[moddata.DeviceID].REScmd);

                UpdateData(IO, cmd, DSPdata.DeviceAr[moddata.DeviceID].Response.RESch,
                    DSPdata.DeviceAr[moddata.DeviceID].Response.RESchl);
                RESupdate = false;
            }
        }




        /// <summary>
        /// Public entry for response refreshes. For an output index within range, the refresh of
        /// that one control is marshalled through Dispatcher.Invoke, so it can be called from
        /// outside the UI thread.
        /// </summary>
        public void UpdateRES(DataStruct.tag_Channel_Data_type typ, IOside side, int chindex)
        {
            if (side == IOside.Input)
            {
                int ch = chindex;

                if (ch < InputNum)
                    return;
            }
            else if (side == IOside.Output)
            {
                if (chindex < OutputNum)
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ctrOutput[chindex].UpdateData(typ);
                    }));
            }

        }

        /// <summary>
        /// DSP-side changes go to every channel. An input or output change refreshes the named
        /// channel and then each index in chLink, which must not be null, since Length is read
        /// first, and must hold valid slots. Any other side is passed to the port view if it
        /// exists.
        /// </summary>
        private void UpdateData(IOside IO, MODULE_TYPE modType, int ch, int[] chLink)
        {
            int cl = chLink.Length;

            if (IO == IOside.DSP)
                UpdateData(modType);
            else if (IO == IOside.Input)
            {
                ctrInput[ch].UpdateData(modType);

                if (cl > 0)
                {
                    for (int i = 0; i < cl; i++)
                    {
                        ctrInput[chLink[i]].UpdateData(modType);
                    }
                }
            }
            else if (IO == IOside.Output)
            {
                ctrOutput[ch].UpdateData(modType);

                if (cl > 0)
                {
                    for (int i = 0; i < cl; i++)
                    {
                        ctrOutput[chLink[i]].UpdateData(modType);
                    }
                }

                // A full output refresh can change link flags, so the header checkboxes are
                // re-read as well.
                if (modType == MODULE_TYPE.ALL)
                    UpdateHeader();
            }
            else
            {
                if (DevicePortView != null)
                    DevicePortView.UpdateData(IO);
            }
        }

        /// <summary>
        /// Broadcasts one module type to every channel. A matrix gain change also redraws routing.
        /// A name change rebuilds the header texts: a group shows " Member " and its member count,
        /// and a device shows "IP : " and its address.
        /// </summary>
        private void UpdateData(MODULE_TYPE modType)
        {
            for (int i = 0; i < InputNum; i++)
            {
                ctrInput[i].UpdateData(modType);
            }

            for (int i = 0; i < OutputNum; i++)
            {
                ctrOutput[i].UpdateData(modType);
            }
            if (modType == MODULE_TYPE.MATRIX_GAIN)
                DeviceRouting?.UpdateDSPdata();
            if (modType == MODULE_TYPE.DEVICE_NAME)
            {
                bDeviceName = moddata.GroupID > 0 ? ManageGroup.arrGroupDevice[moddata.GroupID].Name : DSPdata.arrDevice[moddata.DeviceID].devName;

                bIP = moddata.GroupID > 0 ? " Member " : "IP : ";
                bDeviceIP = moddata.GroupID > 0 ? ManageGroup.arrGroupDevice[moddata.GroupID].MemberCount.ToString() : DSPdata.arrDevice[moddata.DeviceID].devIPstring;

                bFrmTitle = moddata.GroupID > 0 ? ManageGroup.arrGroupDevice[moddata.GroupID].Name : DSPdata.arrDevice[moddata.DeviceID].devName;

                OnPropertyChanged("bDeviceName");
                OnPropertyChanged("bIP");
                OnPropertyChanged("bDeviceIP");
                OnPropertyChanged("bFrmTitle");

            }
        }

        public string bDeviceName { get; set; }
        public string bIP { get; set; }
        public string bDeviceIP { get; set; }

        public string ledStatusUid { get; set; }

        /// <summary>
        /// An online device mirrors the shared ledState (0 is off, anything else is on); any other
        /// mode shows offline. Work happens only when the state changes. The lag text is refreshed
        /// only inside that branch, so it updates at blink transitions; for example, DevLagAVG 12
        /// becomes "12ms".
        /// </summary>
        private void StateBlink()
        {

            BlinkState state;
            if (DSPdata.arrDevice[moddata.DeviceID].dev_Mode == DEV_MODE.ONLINE)
            {
                if (kStruct.ledState == 0)
                    state = BlinkState.off;
                else
                    state = BlinkState.on;
            }
            else
            {
                state = BlinkState.offline;
            }

            if (tmpBlink != state)
            {
                tmpBlink = state;

                if (tmpBlink == BlinkState.off)
                    ledStatusUid = "off";
                else if (tmpBlink == BlinkState.on)
                    ledStatusUid = "online";
                else if (tmpBlink == BlinkState.offline)
                    ledStatusUid = "offline";

                OnPropertyChanged("ledStatusUid");

                if (tmpLag != DSPdata.DeviceAr[moddata.DeviceID].DevLagAVG)
                {
                    tmpLag = DSPdata.DeviceAr[moddata.DeviceID].DevLagAVG;
                    bDeviceLag = tmpLag.ToString() + "ms";

                    OnPropertyChanged("bDeviceLag");
                }
            }
        }

        /// <summary>
        /// These overloads only post a request. Nothing is refreshed until the next tick reaches
        /// UpdateRes, and a later call replaces an earlier one. The response overload also records
        /// the response and posts RESPONSE.
        /// </summary>
        public void cmdUpdate(MODULE_TYPE modType, IOside IO)
        {
            DSP_IOSIDE = IO;
            DSP_MODULE = modType;
        }

        public void cmdUpdate(MODULE_TYPE modType)
        {
            DSP_MODULE  = modType;
        }

        public void cmdUpdate(DSP_Responce res)
        {
            DSP_RES = res;
            DSP_MODULE = MODULE_TYPE.RESPONSE;
        }

        #endregion

        public string bDeviceLag { get; set; }

        #region Delegate

        public delegate void EventTransfer(tag_module_header hdr);
        public delegate void EQDelegate(int band);
        #endregion

        #region Preset

        /// <summary>
        /// Fills the header from group or device data, then refreshes every input, the header boxes
        /// for non-PicoRACK models, every output, routing and ports. The first completed run
        /// finishes startup.
        /// </summary>
        public void UpdateFRM()
        {
            if (Updating)
                return;
            Updating = true;
            if (moddata.GroupID > 0)
            {
                bDeviceName = ManageGroup.arrGroupDevice[moddata.GroupID].Name;
                bIP = " Member ";
                bDeviceIP = ManageGroup.arrGroupDevice[moddata.GroupID].MemberCount.ToString();

                bFrmTitle = ManageGroup.arrGroupDevice[moddata.GroupID].Name;
                bPreset = System.Windows.Visibility.Collapsed;
            }
            else
            {

                bDeviceName = DSPdata.arrDevice[moddata.DeviceID].devName;
                bIP = "IP : ";
                bDeviceIP = DSPdata.arrDevice[moddata.DeviceID].devIPstring;

                bFrmTitle = DSPdata.arrDevice[moddata.DeviceID].devName;

                if (DeviceModel.DeviceTYPE == Device_TYPE.PicoRACK)
                {
                    // The first preset name is split after two characters and shown with a colon
                    // between the parts; for example, "05Vocal" becomes "05 : Vocal". Both Remove
                    // calls require at least two characters.
                    string aaa = DSPdata.arrDetail[moddata.DeviceID].Preset_name[0].Name_String.Remove(0,2);
                    string bbb = DSPdata.arrDetail[moddata.DeviceID].Preset_name[0].Name_String.Remove(2);
                    bPresetName = bbb + " : " + aaa;
                    OnPropertyChanged("bPresetName");
                    bPreset = System.Windows.Visibility.Visible;
                }
                else
                {
                    bPreset = System.Windows.Visibility.Collapsed;
                }
            }

            OnPropertyChanged("bDeviceName");
            OnPropertyChanged("bIP");
            OnPropertyChanged("bDeviceIP");
            OnPropertyChanged("bFrmTitle");
            OnPropertyChanged("bPreset");

            if (!StartingUP)
                kStruct.ProcBar.INCtab();

            if (InputNum > 0)
            {
                    for (int i = 0; i < InputNum; i++)
                    {

                        // Invoke is synchronous, so the loop variable i captured by the lambda
                        // still holds the current index while the lambda runs.
                        this.Dispatcher.Invoke(() =>
                        {
                            ctrInput[i].UpdateData(MODULE_TYPE.ALL);
                        });

                        if (!StartingUP)
                            kStruct.ProcBar.INCtab();

                    }
                
            }
            if (DeviceModel.DeviceTYPE != Device_TYPE.PicoRACK)
            {
                UpdateHeader();
            }

            for (int i = 0; i < OutputNum; i++)
            {

                this.Dispatcher.Invoke(() =>
                {
                    ctrOutput[i].UpdateData(MODULE_TYPE.ALL);
                });


                if (!StartingUP)
                    kStruct.ProcBar.INCtab();
            }
            
            if (DeviceRouting != null)
            {
                DeviceRouting.UpdateDSPdata();
            }

            if (DevicePortView != null)
            {
                DevicePortView.UpdateData(MODULE_TYPE.ALL);
            }

            // Runs only the first time: it marks startup done, moves the window to the top-left,
            // and fades opacity from 0.1 to 1 over half a second, finishing the progress bar when
            // the fade ends. MinWidth becomes the widest channel control plus 50, capped at the
            // screen width. For example, a widest control of 700 gives 750 on a 1920-wide screen
            // but 640 on a 640-wide one.
            if (!StartingUP)
            {
                StartingUP = true;
                SEQ = StartSEQ.Success;
                this.Left = 0;

                this.Top = 0;

                DoubleAnimation animation = new DoubleAnimation();
                animation.From = 0.1;
                animation.To = 1;
                animation.Duration = TimeSpan.FromSeconds(0.5);
                animation.Completed += new EventHandler(StartAnima_Completed);
                this.BeginAnimation(Window.OpacityProperty, animation);

                for (int i = 0; i < InputNum; i++)
                {
                    if (tabWidth < ctrInput[i].ActualWidth)
                        tabWidth = ctrInput[i].ActualWidth;
                }
                for (int i = 0; i < OutputNum; i++)
                {
                    if (tabWidth < ctrOutput[i].ActualWidth)
                        tabWidth = ctrOutput[i].ActualWidth;
                }


                tabWidth += 50;
                if (screenWidth > tabWidth)
                    this.MinWidth = tabWidth;
                else
                    this.MinWidth = screenWidth;
            }

            // Clears the waits and takes a new scene snapshot, so the next tick does not treat the
            // scene just drawn as a new change.
            Updating = false;
            DSPsceneloadWait = false;
            CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
        }

        private void StartAnima_Completed(object sender, EventArgs e)
        {

            kStruct.ProcBar.Finish();
        }



        public bool bParallel { get; set; }
        public bool bBridge { get; set; }
        public bool bLINK { get; set; }
        /// <summary>
        /// Maps inp_sel 1, 2 and 3 to normal, parallel and bridge; any other value leaves the
        /// previous flags. With two outputs, link shows only if both channels have a nonzero Link.
        /// With four, only channels 0 and 1 are checked. Any other output count leaves link set to
        /// true.
        /// </summary>
        public void UpdateHeader()
        {
            if (inp_sel == 1)
            {
                bParallel = false; bBridge = false;
            }
            if (inp_sel == 2)
            {
                bParallel = true; bBridge = false;
            }
            if (inp_sel == 3)
            {
                bParallel = false; bBridge = true;
            }


            OnPropertyChanged("bParallel");
            OnPropertyChanged("bBridge");

            bool linkstatus = true;

            if (OutputNum > 2)
            {
                if (OutputNum == 4)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        if (moddata.GroupID > 0)
                        {
                            if (ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[i].Link == 0)
                            {
                                linkstatus = false;
                            }
                        }
                        else
                        {
                            if (DSPdata.arrDevice[moddata.DeviceID].OutputData[i].Link == 0)
                            {
                                linkstatus = false;
                            }
                        }
                    }
                }
            }
            else if (OutputNum == 2)
            {
                for (int i = 0; i < OutputNum; i++)
                {
                    if (moddata.GroupID > 0)
                    {
                        if (ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[i].Link == 0)
                        {
                            linkstatus = false;
                        }
                    }
                    else
                    {
                        if (DSPdata.arrDevice[moddata.DeviceID].OutputData[i].Link == 0)
                        {
                            linkstatus = false;
                        }
                    }
                }
            }

            bLINK = linkstatus;
            OnPropertyChanged("bLINK");
        }

        /// <summary>
        /// Opens the preset manager modally. A loaded preset triggers UpdateFRM, and a pending
        /// device response arms the scene wait through PresetResWait. The reference is cleared when
        /// the dialog closes. ShowDialog blocks until the user closes it.
        /// </summary>
        private void cmdPreset_Click(object sender, RoutedEventArgs e)
        {
            PresetManage = new frmPresetManger(moddata);
            PresetManage.UpdateData(moddata);
            PresetManage.evnPresetLoaded += new frmPresetManger.PresetLoad(UpdateFRM);
            PresetManage.evnPresetRES += PresetResWait;
            PresetManage.evnTools += new DSPcore.lib.ToolsCommand(cmd_evnTools);
            PresetManage.Closed += delegate (object sen, EventArgs args)
            {
                PresetManage = null;
            };
            PresetManage.ShowDialog();

        }

        frmPresetManger PresetManage;

        /// <summary>
        /// Snapshots the scene counter and arms the wait. It also marks that the tick should finish
        /// the progress bar once the scene changes or the wait times out.
        /// </summary>
        void PresetResWait()
        {
            CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
            LoadDevicePresetFinish = true;
            DSPsceneloadWait = true;
        }

        bool LoadDevicePresetFinish;

        /// <summary>
        /// Checking Link opens a dialog labelled with the first two output names; group names are
        /// trimmed from their char arrays. The chosen direction is applied in LinkParam, and the
        /// header is re-read after the dialog closes either way. Unchecking sends direction 0 and
        /// refreshes every output's OP data.
        /// </summary>
        private void chkLink_Click(object sender, RoutedEventArgs e)
        {
            if (chkLink.IsChecked == true)
            {
                string ch1name;
                string ch2name;
                if (moddata.GroupID > 0)
                {
                    ch1name = kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[0].name));
                    ch2name = kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[moddata.GroupID].OutputData[1].name));
                }
                else
                {
                    ch1name = DSPdata.arrDetail[moddata.DeviceID].Output_name[0].Name_String;
                    ch2name = DSPdata.arrDetail[moddata.DeviceID].Output_name[1].Name_String;
                }

                frmLink frmlink = new frmLink();
                frmlink.evnDirection += new frmLink.ValueDirection(LinkParam);
                frmlink.setCHname(ch1name, ch2name);
                frmlink.ShowDialog();
                UpdateHeader();
            }
            else
            {
                ManageDSP.OUTPUT_LINK_PARAM(moddata, 0, true);
                for (int i = 0; i < OutputNum; i++)
                {
                    ctrOutput[i].UpdateData(MODULE_TYPE.OP);

                }
            }


        }
        /// <summary>
        /// Sends the chosen direction for the link and then refreshes every output fully, because
        /// linking can copy settings between channels.
        /// </summary>
        private void LinkParam(int Direction)
        {
            ManageDSP.OUTPUT_LINK_PARAM(moddata, Direction, true);

            for (int i = 0; i < OutputNum; i++)
            {
                ctrOutput[i].UpdateData(MODULE_TYPE.ALL);
            }
            UpdateHeader();
        }

        /// <summary>
        /// Parallel and bridge exclude each other. Setting IsChecked from code does not raise
        /// Click, so the other handler does not run. The stored input_select code is written before
        /// AMP_MODE is sent, so later reads of inp_sel match the mode.
        /// </summary>
        private void chkParallel_Click(object sender, RoutedEventArgs e)
        {
            if (chkParallel.IsChecked == true)
            {
                if (chkBridge.IsChecked == true)
                    chkBridge.IsChecked = false;
                ManageDSP.InputStore(moddata)[0].input_select = 2;
                ManageDSP.AMP_MODE(moddata, kStruct.InputMode.Parallel);
            }
            else
            {
                ManageDSP.InputStore(moddata)[0].input_select = 1;
                ManageDSP.AMP_MODE(moddata, kStruct.InputMode.Normal);
            }
        }

        /// <summary>
        /// Mirror of the parallel handler, using code 3 for bridge and 1 for normal.
        /// </summary>
        private void chkBridge_Click(object sender, RoutedEventArgs e)
        {
            if (chkBridge.IsChecked == true)
            {
                if (chkParallel.IsChecked == true)
                    chkParallel.IsChecked = false;
                ManageDSP.InputStore(moddata)[0].input_select = 3;
                ManageDSP.AMP_MODE(moddata, kStruct.InputMode.Bridge);
            }
            else
            {
                ManageDSP.InputStore(moddata)[0].input_select = 1;
                ManageDSP.AMP_MODE(moddata, kStruct.InputMode.Normal);
            }
        }
        #endregion







        /// <summary>
        /// Channel file requests are passed on unchanged to this window's own subscribers; there
        /// are none if nobody subscribed.
        /// </summary>
        private void SaveCHfile(tag_module_header hdr)
        {
            if (evnSaveFile != null)
                evnSaveFile(hdr);
        }
        private void LoadCHfile(tag_module_header hdr)
        {
            if (evnLoadFile != null)
                evnLoadFile(hdr);
        }
        public event EventTransfer evnSaveFile;
        public event EventTransfer evnLoadFile;

        private void FormHeader_evnExit()
        {
            this.Close();
        }

        /// <summary>
        /// Set when the window starts closing, so EQ changes that arrive late are ignored. The
        /// timer stops and the theme event lets go of the window, whichever way it closes.
        /// </summary>
        private bool ClosedStart;

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegates compare equal by
        /// target and method. That lets the theme event release this window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClosedStart = true;
            UpdateCtrVU.Stop();
            Themes.ThemeControl.evnThemeChangeX -= new Themes.ThemeControl.ThemeChange(ThemeChange);
        }
        private void FormHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// SizeToContent is turned off so an explicit width sticks. Restoring from maximized sets
        /// the width to the tabWidth computed on the first UpdateFRM.
        /// </summary>
        private void cmdHdr_evnMaximize()
        {
            SizeToContent = SizeToContent.Manual;

            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                this.Width = tabWidth;
            }

            else
                WindowState = WindowState.Maximized;



        }


        /// <summary>
        /// Only a left-button press starts DragMove, which WPF allows only while that button is
        /// down.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Pins the window to the left edge and centres it vertically; for example, a screen height
        /// of 1080 and a window height of 600 give a Top of 240.
        /// </summary>
        void CenterWindowOnScreen()
        {
            double width = this.Width;
            double height = this.Height;
            this.Left = 0;
            this.Top = screenHeight / 2 - height / 2;
        }

        void VerCenterScreen()
        {
            double height = this.Height;
            this.Top = screenHeight / 2 - height / 2;
        }

        private void TabItem_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each tab handler focuses the first channel control of its pair, so that slot must
        /// already exist when the tab gains focus.
        /// </summary>
        private void tabIN12_GotFocus(object sender, RoutedEventArgs e)
        {
            ctrInput[0].ControlFocus();
        }

        private void tabIN34_GotFocus(object sender, RoutedEventArgs e)
        {
            ctrInput[2].ControlFocus();
        }

        private void tab12_GotFocus(object sender, RoutedEventArgs e)
        {
            ctrOutput[0].ControlFocus();
        }

        private void tab34_GotFocus(object sender, RoutedEventArgs e)
        {
            ctrOutput[2].ControlFocus();
        }

        private void tab56_GotFocus(object sender, RoutedEventArgs e)
        {
            ctrOutput[4].ControlFocus();
        }

        private void tab78_GotFocus(object sender, RoutedEventArgs e)
        {
            ctrOutput[6].ControlFocus();
        }

        /// <summary>
        /// The port and routing views are built on first focus rather than at startup.
        /// </summary>
        private void tabPort_GotFocus(object sender, RoutedEventArgs e)
        {
            CreatePort();
        }

        private void tabRouting_GotFocus(object sender, RoutedEventArgs e)
        {
            CreateRouting();
        }

        #region Routing

        /// <summary>
        /// Jumps to the tab that holds the edited channel: inputs 0-3 map to two tabs and outputs
        /// 0-7 to four. Port edits go to the port tab.
        /// </summary>
        private void routingEdit(MODULE_TYPE mod, int chindex)
        {
            if (mod == MODULE_TYPE.MOD_INPUT_SRC_MATRIX)
            {
                if (chindex < InputNum)
                {
                    if (chindex < 2)
                        tabIN12.Focus();
                    else if (chindex < 4)
                        tabIN34.Focus();
                }
            }
            else if (mod == MODULE_TYPE.MOD_OUTPUT_DST_MATRIX)
            {
                if (chindex < OutputNum)
                {
                    if (chindex < 2)
                        tab12.Focus();
                    else if (chindex < 4)
                        tab34.Focus();
                    else if (chindex < 6)
                        tab56.Focus();
                    else if (chindex < 8)
                        tab78.Focus();
                }
            }
            else if (mod == MODULE_TYPE.MOD_INPUT_PORT || mod == MODULE_TYPE.MOD_OUTPUT_PORT)
            {
                tabPort.Focus();
            }
        }

        /// <summary>
        /// A new source (MOD_INPUT_PORT) refreshes the input control's selector and a matrix change
        /// (MOD_OUTPUT_DST_MATRIX) the output control's matrix, each only within range.
        /// </summary>
        private void RoutingConnectChange(MODULE_TYPE mod, int chindex)
        {
            if (mod == MODULE_TYPE.MOD_INPUT_PORT)
            {
                if (chindex < InputNum)
                    ctrInput[chindex].UpdateData(MODULE_TYPE.INPUT_SELECTOR);
            }
            else if (mod == MODULE_TYPE.MOD_OUTPUT_DST_MATRIX)
            {
                if (chindex < OutputNum)
                    ctrOutput[chindex].UpdateData(MODULE_TYPE.MATRIX_GAIN);
            }
        }

        public event ToolsCommand evnTools;

        /// <summary>
        /// Outer listeners hear every command first, then local controls refresh. SET on a bank or
        /// scene only finishes the progress bar. Any other SET refreshes the edited channel and
        /// then its linked channels. A bank RECALL arms the scene wait the same way a preset does.
        /// RESET refreshes the channels listed by GetChannelLink.
        /// </summary>
        void cmd_evnTools(tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            if (evnTools != null)
                evnTools(hdr, mod, cmd);

            if (cmd == kCOMMAND.SET)
            {
                if (mod == MODULE_TYPE.BANK || mod == MODULE_TYPE.SCENE)
                {
                    kStruct.ProcBar.Finish();
                    return;
                }

                // The link list comes from the header's own channel, so every linked channel shows
                // the value the DSP layer copied to it.
                int[] linkCH = ManageDSP.GetChannelLink(hdr);
                if (hdr.IOside == IOside.Input)
                {
                    ctrInput[hdr.chindex].UpdateData(mod);
                    for (int i = 0; i < linkCH.Length; i++)
                    {
                        ctrInput[linkCH[i]].UpdateData(mod);
                    }
                }
                else if (hdr.IOside == IOside.Output)
                {
                    ctrOutput[hdr.chindex].UpdateData(mod);
                    for (int i = 0; i < linkCH.Length; i++)
                    {
                        ctrOutput[linkCH[i]].UpdateData(mod);
                    }
                }
            }
            if (cmd == kCOMMAND.RECALL && mod == MODULE_TYPE.BANK)
            {
                CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
                DSPsceneloadWait = true;
            }





            if (cmd == kCOMMAND.RESET)
            {
                int[] ResetCH = ManageDSP.GetChannelLink(hdr);
                if (hdr.IOside == IOside.Input)
                {
                    for (int i = 0; i < ResetCH.Length; i++)
                    {
                        ctrInput[ResetCH[i]].UpdateData(mod);
                    }
                }
                else if (hdr.IOside == IOside.Output)
                {
                    for (int i = 0; i < ResetCH.Length; i++)
                    {
                        ctrOutput[ResetCH[i]].UpdateData(mod);
                    }
                }
            }



        }
        private void tabPort_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void tabPort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void tabPort_Loaded(object sender, RoutedEventArgs e)
        {


        }
        #endregion

        private void tabMain_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Keeps the routing view's drawn elements in step with the new window size, once that view
        /// exists.
        /// </summary>
        private async void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DeviceRouting != null)
                await DeviceRouting.UpdateTaskPOS();
        }

        /// <summary>
        /// Ignored once closing has begun. Otherwise the band change is applied on the UI thread to
        /// every listed output; an empty list does nothing.
        /// </summary>
        private async void Output_evnEQchange(int[] chl, int Band, EQ_CMD paraChange)
        {
            if (ClosedStart)
                return;
            if (chl.Length > 0)
            {
                await Task.Run(() =>
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        for (int i = 0; i < chl.Length; i++)
                        {
                            ctrOutput[chl[i]].UpdateEQ(Band, paraChange);
                        }
                    }));
                });



            }

        }

        /// <summary>
        /// Applies one band change to a single output on the UI thread and reports true once done.
        /// </summary>
        private async Task<bool> OutputEQupdate(int ch, int band, EQ_CMD paraChange)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    ctrOutput[ch].UpdateEQ(band, paraChange);
                }));
            });
            return true;
        }




        /// <summary>
        /// A router change only redraws the routing view. An OP or matrix change redraws routing and
        /// then the listed channels.
        /// </summary>
        private async void OutputDataChange(int[] chl, MODULE_TYPE modType)
        {

            if (modType == MODULE_TYPE.SIGNAL_ROUTER)
            {
                if (DeviceRouting != null)
                    DeviceRouting.UpdateDSPdata();
                return;

            }
            else if (modType == MODULE_TYPE.OP || modType == MODULE_TYPE.MATRIX_GAIN)
            {
                if (DeviceRouting != null)
                    DeviceRouting.UpdateDSPdata();
            }

            // For all other module types, and after an OP or matrix redraw, the listed channels
            // refresh on the UI thread.
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    for (int i = 0; i < chl.Length; i++)
                    {
                        ctrOutput[chl[i]].UpdateData(modType);
                    }
                }));
            });
        }









        /// <summary>
        /// Applies the band change to every listed input on the UI thread.
        /// </summary>
        private async void InputEQchange(int[] chl, int Band, EQ_CMD paraChange)
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    for (int i = 0; i < chl.Length;i++)
                    {
                        ctrInput[chl[i]].UpdateEQ(Band, paraChange);
                    }
                }));
            });
        }

        /// <summary>
        /// An OP change refreshes every input, not only the listed ones, and then routing. A limit
        /// change only redraws routing. Other types refresh just the listed inputs on the UI
        /// thread.
        /// </summary>
        private async void InputDataChange(int[] chl, MODULE_TYPE modType)
        {
            if (modType == MODULE_TYPE.OP)
            {
                for (int i = 0; i < InputNum; i++)
                {
                    ctrInput[i].UpdateData(MODULE_TYPE.OP);
                }
                if (DeviceRouting != null)
                    DeviceRouting.UpdateDSPdata();
                return;
            }

            if (modType == MODULE_TYPE.LIMIT)
            {
                if (DeviceRouting != null)
                    DeviceRouting.UpdateDSPdata();
                return;
            }
            

            
           
                await Task.Run(() =>
                {
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        for (int i= 0; i < chl.Length; i++)
                        {
                            ctrInput[chl[i]].UpdateData(modType);
                        }
                    }));
                });
            
        }


        /// <summary>
        /// Set by UpdateFRM: the preset line is visible only for PicoRACK single devices.
        /// </summary>
        public Visibility bPreset { get; set; }
        public string bPresetName { get; set; }

        /// <summary>
        /// Clicking the device name arms the scene wait, tells listeners to refresh the preset, and
        /// asks the device for its scene. The timer then redraws the form when the scene counter
        /// changes, or gives up after the timeout.
        /// </summary>
        private void DeviceName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PresetResWait();
            if (evnTools != null)
                evnTools(moddata, MODULE_TYPE.PRESET, kCOMMAND.REFRESH);

            ConnDSP.LoadScene(moddata.DeviceID);

        }
    }
}
