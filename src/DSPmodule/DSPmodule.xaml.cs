/*
 * Shows one DSP device as a card: its number, model, name, IP, MAC, firmware, ping, status, mute,
 * group and per-channel names with level meters. A host builds it with a device index, then calls
 * UpdateDevice, UpdateData and UpdateVU repeatedly. CreateDeviceData sizes the ports and builds
 * the channel rows; it must run before UpdateVU does anything, because the CreateDevice flag gates
 * that method. The update methods compare cached bound properties with the shared DSPdata tables
 * and raise PropertyChanged only when a value differs. Button and combo handlers open modal
 * dialogs and pass results to the host through the public events.
 */
using DSPcore.lib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;


namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// DSPmodule.xaml 的互動邏輯
    /// </summary>
    public partial class DSPmodule : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Raised by cmdEdit_Click with this card's device index, and only while the device belongs
        /// to no group.
        /// </summary>
        public delegate void DeviceCMD(int DeviceID);
        public event DeviceCMD evnDeviceEdit;
        /// <summary>
        /// Raised after a successful group join, with the group-mode module type and the set-scene
        /// command.
        /// </summary>
        public event ToolsCommand evnTools;
        public delegate void DeviceFrmSetting(kStruct.tag_module_header hdr);
        /// <summary>
        /// Raised by ShowEQ_Panel and by the panel EQ button; the header tells the host which
        /// device and side to open.
        /// </summary>
        public event DeviceFrmSetting evnDeviceSetting;
        public delegate void SaveEQdata(kStruct.tag_module_header hdr);
        /// <summary>
        /// These two events relay the EQH dialog's save and load requests; SaveEQH and LoadEQH wrap
        /// the id and side into a header.
        /// </summary>
        public event SaveEQdata evnEQHSaveFile;
        public event SaveEQdata evnEQHLoadFile;
        /// <summary>
        /// The settings dialog's firmware events (evnUpdate, evnUpdateList) are relayed unchanged
        /// through UPDate and cmdUpdateFwList.
        /// </summary>
        public delegate void ValuePath(string ip, string firmwarepath, int dspID);
        public event ValuePath evnUpdate;
        public delegate void FwFirmwareList(int DeviceID, int ListIDX, int FwID);
        public event FwFirmwareList evnUpdateList;
        /// <summary>
        /// Raised after the device's group is changed from the combo or from the settings dialog,
        /// with the new group id.
        /// </summary>
        public delegate void GroupChange(int DeviceID, int SelGroup);
        public event GroupChange evnGroupChange;

        /// <summary>
        /// Index into DSPdata.arrDevice, DeviceAr and arrDetail; every device property below reads
        /// through it.
        /// </summary>
        private int DeviceID;
        /// <summary>
        /// Last seen sub-model, compared with the device's current one to decide when the channel
        /// rows must be rebuilt.
        /// </summary>
        private byte SubModelID;
        /// <summary>
        /// Number of input and output rows built by CreateChannel; DSTACK devices take these from
        /// their sub-model, others from the model.
        /// </summary>
        private int inputPort;
        private int outputPort;

        /// <summary>
        /// Parallel arrays indexed by channel: row panel, meter and name text for each port.
        /// </summary>
        StackPanel[] InputCH;
        StackPanel[] OutputCH;
        private ctrLevelMeter[] InputVU;
        private ctrLevelMeter[] OutputVU;

        TextBlock[] txtInputName;
        TextBlock[] txtOutputName;

        /// <summary>
        /// Per-channel scratch values; tmpOutputVU holds the level chosen for a non-limit output
        /// before it is sent to the meter.
        /// </summary>
        private SByte[] tmpInputVU;
        private SByte[] tmpOutputVU;
        private SByte[] tmpOutputLimit;

        private kStruct.DstackModel DstackSubModel;

        /// <summary>
        /// Starts at the first library entry and is replaced when a different sub-model is
        /// detected.
        /// </summary>
        private kStruct.Device_SubModel SubModelData = kStruct.SubModelLIB[0];
        /// <summary>
        /// Header whose DeviceID follows DeviceID; it is handed to the battery control and to the
        /// DSTACK voltage lookups.
        /// </summary>
        private kStruct.tag_module_header moddata;

        /// <summary>
        /// These getters read the shared tables on each access, so they return the current entry
        /// for DeviceID rather than a held copy.
        /// </summary>
        private kStruct.Device_Model ModelData
        {
            get { return DSPdata.arrDevice[DeviceID].ModelData; }
        }

        private string DeviceName
        {
            get { return DSPdata.arrDevice[DeviceID].devName; }
        }
      
        private string DeviceIP
        {
            get { return DSPdata.arrDevice[DeviceID].devIPstring; }
        }
      
        private string DeviceMAC
        {
            get { return DSPdata.arrDevice[DeviceID].devMACstring; }
        }
     
        private string DeviceVer
        {
            // Firmware version comes from DeviceAr, not from arrDevice like the other fields.
            get { return DSPdata.DeviceAr[DeviceID].strFirmwareVersion; }
        }
       
        private int DeviceGroupID
        {
            get { return DSPdata.arrDevice[DeviceID].Parameter.GroupID; }
        }
       
        private int InputVUnum
        {
            get { return ModelData.Input_VU; }
        }

        private kMUTE sysMute
        {
            get { return DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute; }
        }

        private kStruct.DEV_MODE DeviceMode
        {
            get { return DSPdata.arrDevice[DeviceID].dev_Mode; }
        }

        /// <summary>
        /// True when the model has any plain or AFL level meters on that side; rows are then built
        /// with a meter attached.
        /// </summary>
        private bool EnableINPUTvu;
        private bool EnableOUTPUTvu;

        /// <summary>
        /// CreateDevice is false while channels are being rebuilt, which makes UpdateVU return at
        /// once; CreateSuccess records that a build finished.
        /// </summary>
        private bool CreateDevice;
        private bool CreateSuccess;

        /// <summary>
        /// Chooses which limiter bypass value makes UpdateVU draw an output in limit mode.
        /// </summary>
        private LimiterFormat limitFormat;

        /// <summary>
        /// Last seen response counters; a difference from the device's counter triggers a name or
        /// mute refresh. Zero forces a refresh after a rebuild.
        /// </summary>
        private int NameUpdateCount;
        private int DeviceUpdateCount;
        /// <summary>
        /// Number of channels UpdateVU loops over; set only after CreateChannel has built every
        /// row.
        /// </summary>
        private byte CreateOutputVUsuccess;
        private byte CreateInputVUsuccess;
        /// <summary>
        /// Latch so the offline branch of UpdateStatus disables the meters once, not on every pass;
        /// going online clears it.
        /// </summary>
        private bool pauseVU;

        /// <summary>
        /// Last battery voltage sent to the battery control; a new reading is pushed only when it
        /// differs.
        /// </summary>
        private double tmpVolt;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the property name explicitly, because the caller-name default would name
        /// the calling method, not the bound property.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 公開屬性供 XAML 綁定
        public bool bShowBattery { get; set; }

        /// <summary>
        /// Starts at -1 so the first comparison with a real model ID differs.
        /// </summary>
        private int ModelID = -1;

        public DSPmodule()
        {
            // The control is its own DataContext, so XAML binds straight to the b-prefixed
            // properties.
            InitializeComponent();
            this.DataContext = this;
            // With no device index set, this refreshes the group lists for device 0.
            UpdateGroup();
            // The card starts invisible and fades to full opacity over half a second.
            this.Opacity = 0;
            DoubleAnimation myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = 0;
            myDoubleAnimation.To = 1;
            myDoubleAnimation.Duration = TimeSpan.FromSeconds(0.5);
            myDoubleAnimation.Completed += new EventHandler(StartAnima_Completed);
            this.BeginAnimation(OpacityProperty, myDoubleAnimation);
        }

        /// <summary>
        /// True while UpdateGroup refills and selects the combo, so cboGroup_DropDownClosed ignores
        /// that selection.
        /// </summary>
        private bool ResUpdate;



        public DSPmodule(int DevID)
        {
            // Channels are not built here; UpdateVU stays idle until UpdateDevice or
            // CreateDeviceData runs.
            CreateDevice = false;
            DeviceID = DevID;
            // Kept in step with DeviceID so the battery control later gets this device's header.
            moddata.DeviceID = DevID;
            ModelID = DSPdata.arrDevice[DeviceID].ModelData.ID;
            InitializeComponent();
            this.DataContext = this;
            this.Opacity = 0;
            DoubleAnimation myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = 0;
            myDoubleAnimation.To = 1;
            myDoubleAnimation.Duration = TimeSpan.FromSeconds(0.5);
            myDoubleAnimation.Completed += new EventHandler(StartAnima_Completed);
            this.BeginAnimation(OpacityProperty, myDoubleAnimation);
        }
        private void StartAnima_Completed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 更新指定的設備到 UI 控件中
        /// </summary>
        /// <param name="DevID">已定義的設備 ID</param>
        public void UpdateDevice(int DevID)
        {
            // A new index always rebuilds. The same index rebuilds only if the model or sub-model
            // changed, e.g. sub-model 1 to 2, or if no build has finished yet.
            if (DevID != DeviceID)
            {
                CreateDevice = false;
                DeviceID = DevID;
                moddata.DeviceID = DevID;
                ModelID = DSPdata.arrDevice[DeviceID].ModelData.ID;
                CreateDeviceData();
            }
            else
            {
                if (ModelID != DSPdata.arrDevice[DeviceID].ModelData.ID ||
                    SubModelID != DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel)
                {
                    CreateDevice = false;
                    ModelID = DSPdata.arrDevice[DeviceID].ModelData.ID;
                    SubModelID = DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                    SubModelData = DSPdata.GETsubModelData(new kStruct.tag_module_header(DeviceID, 0));
                    CreateDeviceData();
                }
                else if (!CreateSuccess)
                {
                    CreateDeviceData();
                }
            }
            // Runs after any rebuild. UpdateGroup comes last, so its edit-enable decision
            // overrides the one UpdateStatus makes inside UpdateData.
            UpdateData();
            UpdateGroup();
        }

        public bool bShowGroup { get; set; }
        public bool bShowGPIO { get; set; }
        public bool bShowSetting { get; set; }
        public bool bShowLogo { get; set; }


        private void CreateDeviceData()
        {
            // Cleared first so concurrent UpdateVU calls skip while the arrays are being resized.
            CreateDevice = false;
            // Zeroing both counters makes the next update reload names and mute state whenever the
            // device's counters are nonzero.
            NameUpdateCount = 0;
            DeviceUpdateCount = 0;

            // The sub-model data must be current before the DSTACK port counts and the logo are
            // derived from it.
            if (SubModelID != DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel)
            {
                SubModelID = DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                SubModelData = DSPdata.GETsubModelData(new kStruct.tag_module_header(DeviceID, 0));
            }

            // Meters on a side are enabled if either the plain or the AFL meter count is nonzero.
            if(ModelData.Input_VU == 0 && ModelData.Input_VU_afl == 0)
            {
                EnableINPUTvu = false;
            }
            else
            {
                EnableINPUTvu = true;
            }

            if (ModelData.Output_VU == 0 && ModelData.Output_VU_afl == 0)
            {
                EnableOUTPUTvu = false;
            }
            else
            {
                EnableOUTPUTvu = true;
            }
            if(ModelData.DeviceTYPE == kStruct.Device_TYPE.DSTACK)
            {
                // DSTACK port counts come from the sub-model, and the battery control gets its
                // voltage range before its first draw.
                DstackSubModel = new kStruct.DstackModel(SubModelID);
                inputPort = DstackSubModel.InputPort;
                outputPort = DstackSubModel.OutputPort;
                bShowBattery = true;
                ctrBattery.moddata = moddata;
                ctrBattery.HighVolt = DSPdata.GetDstackHighVoltage(moddata);
                ctrBattery.LowVolt = DSPdata.GetDstackLowVoltage(moddata);
                ctrBattery.UpdateVolt();

            }
            else
            {
                inputPort = ModelData.Input_port;
                outputPort = ModelData.Output_port;
                bShowBattery = false;
            }

            limitFormat = DSPdata.arrDevice[DeviceID].ModelData.Output_limit_peak;

            // Channel rows are built before the visibility flags are raised, so bound panels show
            // filled rows.
            CreateChannel();

            UpdateLogo();

            if(ModelData.group_device > 0)
            {
                bShowGroup = true;
            }
            else
            {
                bShowGroup = false;
            }
            OnPropertyChanged("bShowGroup");
            OnPropertyChanged("bShowBattery");

            if(ModelData.GPI > 0 || ModelData.GPO > 0)
            {
                bShowGPIO = true;
            }
            else
            {
                bShowGPIO = false;
            }
            OnPropertyChanged("bShowGPIO");

            // Set last, after every array is sized, which lets UpdateVU index the channels.
            CreateDevice = true;
            CreateSuccess = true;
        }

        /// <summary>
        /// Picks a digital-audio logo from the sub-model's port types. Type 1 on either side is
        /// checked first, so input 1 with output 2 shows the type-1 image at width 140. Type 2
        /// shows the other image at width 100. With any other type, or with sub-models disabled,
        /// the logo is hidden.
        /// </summary>
        public void UpdateLogo()
        {
            bool updateStatus = false;
            if (ModelData.SubModelEnable != 0)
            {
                if (SubModelData.Port_Input_Digital_Type == 1 || SubModelData.Port_Output_Digital_Type == 1)
                {
                    updateStatus = true;
                    imgLogo.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                    imgLogo.Width = 140;
                }
                else if (SubModelData.Port_Input_Digital_Type == 2 || SubModelData.Port_Output_Digital_Type == 2)
                {
                    updateStatus = true;
                    imgLogo.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                    imgLogo.Width = 100;
                }
            }

            // The flag is raised only when visibility actually changes.
            if (bShowLogo != updateStatus)
            {
                bShowLogo = updateStatus;
                OnPropertyChanged("bShowLogo");
            }
        }

        public bool ShowBlockInputVU { get; set; }
        public bool ShowBlockOutputVU { get; set; }

        /// <summary>
        /// Rebuilds both channel stacks from inputPort and outputPort. Array.Resize keeps the old
        /// elements, but each slot is overwritten by a new row, and the panel's children are
        /// cleared first so old rows are dropped. A side with zero ports keeps its old arrays and
        /// only hides its block.
        /// </summary>
        private void CreateChannel()
        {
            CreateOutputVUsuccess = 0;
            CreateInputVUsuccess = 0;

            if (inputPort > 0)
            {
                ShowBlockInputVU = true;
                stkInput.Children.Clear();
                Array.Resize(ref InputCH, inputPort);
                Array.Resize(ref InputVU, inputPort);
                Array.Resize(ref tmpInputVU, inputPort);
                Array.Resize(ref txtInputName, inputPort);

                for (int i = 0; i < inputPort; i++)
                {
                    CreateInputChannel(i, EnableINPUTvu);

                    stkInput.Children.Add(InputCH[i]);
                }
            }
            else
            {
                ShowBlockInputVU = false;
            }

            if (outputPort > 0)
            {
                ShowBlockOutputVU = true;
                Array.Resize(ref OutputCH, outputPort);
                Array.Resize(ref OutputVU, outputPort);
                Array.Resize(ref txtOutputName, outputPort);
                Array.Resize(ref tmpOutputVU, outputPort);
                Array.Resize(ref tmpOutputLimit, outputPort);
                stkOutput.Children.Clear();
                for (int i = 0; i < outputPort; i++)
                {

                    CreateOutputChannel(i, EnableOUTPUTvu);
                    stkOutput.Children.Add(OutputCH[i]);
                }
            }
            else
            {
                ShowBlockOutputVU = false;
            }

            OnPropertyChanged("ShowBlockInputVU");
            OnPropertyChanged("ShowBlockOutputVU");

             // Set after both loops, so UpdateVU's loops cover exactly the rows built here.
             CreateInputVUsuccess = (byte)inputPort;
             CreateOutputVUsuccess = (byte)outputPort;

        }

        /// <summary>
        /// Every row gets a meter object, but it is added to the panel only when HaveVU is true.
        /// The meter's 0–96 range matches the clamp in UpdateInputVU.
        /// </summary>
        private void CreateInputChannel(int i, bool HaveVU)
        {
            InputVU[i] = new ctrLevelMeter();
            InputVU[i].vuOrientation = true;
            InputVU[i].BlockNumber = 12;
            InputVU[i].Maximum = 96;

            txtInputName[i] = new TextBlock();
            txtInputName[i].Foreground = Brushes.White;

            InputCH[i] = new StackPanel();
            InputCH[i].Height = 14;
            InputCH[i].Orientation = Orientation.Horizontal;
            InputCH[i].Children.Clear();

            InputCH[i].Children.Add(txtInputName[i]);
            if (HaveVU)
            {
                InputCH[i].Children.Add(InputVU[i]);
            }

        }

        /// <summary>
        /// Same layout as input rows; the 96 maximum matches the clamps in both UpdateOutputVU
        /// overloads.
        /// </summary>
        private void CreateOutputChannel(int i, bool HaveVU)
        {
            OutputVU[i] = new ctrLevelMeter();
            OutputVU[i].vuOrientation = true;
            OutputVU[i].BlockNumber = 12;
            OutputVU[i].Maximum = 96;

            txtOutputName[i] = new TextBlock();
            txtOutputName[i].Foreground = Brushes.White;

            OutputCH[i] = new StackPanel();
            OutputCH[i].Orientation = Orientation.Horizontal;
            OutputCH[i].Height = 14;

            OutputCH[i].Children.Clear();

            OutputCH[i].Children.Add(txtOutputName[i]);
            if(HaveVU)
            {
                OutputCH[i].Children.Add(OutputVU[i]);
            }
        }

        public string bStatusContext { get; set; }
        public bool bShowGroupCheck { get; set; }

        /// <summary>
        /// Maps the device mode to a status word and an edit flag. Offline also disables every
        /// meter once, through pauseVU. The settings button shows only in advanced PC mode. The
        /// group-check mark shows while the device's pending group differs from its current one,
        /// and the combo is refilled only when that mark changes.
        /// </summary>
        public void UpdateStatus()
        {
            kStruct.DEV_MODE tmpMode = DSPdata.arrDevice[DeviceID].dev_Mode;
            bool tmpEditEnable = false;
            string tmpStatus = "";
            switch (tmpMode)
            {
                case kStruct.DEV_MODE.ONLINE:
                    tmpStatus = "online";
                    tmpEditEnable = true;
                    pauseVU = false;

                    break;
                case kStruct.DEV_MODE.OFFLINE:
                    tmpStatus = "offline";
                    tmpEditEnable = false;
                    if (!pauseVU)
                    {
                        if (EnableINPUTvu)
                        {
                            for (int i = 0; i < inputPort; i++)
                            {
                                // Dispatcher.Invoke runs the lambda synchronously on the UI
                                // thread, so each meter is disabled before the loop moves on.
                                Dispatcher.Invoke(() => { InputVU[i].DisableVU(); });
                            }
                        }
                        if (EnableOUTPUTvu)
                        {
                            for (int i = 0; i < outputPort; i++)
                            {
                                Dispatcher.Invoke(() => { OutputVU[i].DisableVU(); });
                            }
                        }
                        pauseVU = true;
                    }
                    break;
                case kStruct.DEV_MODE.BOOTMODE:
                    tmpStatus = "bootmode";
                    tmpEditEnable = false;
                    break;
                case kStruct.DEV_MODE.UPDATE:
                    tmpStatus = "update";
                    tmpEditEnable = false;
                    break;
                case kStruct.DEV_MODE.ENDREBOOT:
                    tmpStatus = "reboot";
                    tmpEditEnable = false;
                    break;
                // Any mode not listed is shown and handled as offline, but without disabling the
                // meters.
                default:
                    tmpStatus = "offline";
                    tmpEditEnable = false;
                    break;
            }

            if (bStatusContext != tmpStatus)
            {
                bStatusContext = tmpStatus;
                OnPropertyChanged("bStatusContext");
            }

            if (bEditEnable != tmpEditEnable)
            {
                bEditEnable = tmpEditEnable;
                OnPropertyChanged("bEditEnable");
            }

            // The settings button follows the PC's mode on every pass, so a mode switch shows or
            // hides it without rebuilding the card.
            if (ConnPC.MyPCdata.pcMode == kStruct.PC_MODE.Adv)
            {
                if (!bShowSetting)
                {
                    bShowSetting = true;
                    OnPropertyChanged("bShowSetting");
                }
            }
            else
            {
                if (bShowSetting)
                {
                    bShowSetting = false;
                    OnPropertyChanged("bShowSetting");
                }
            }



            // Names are reloaded only when the device's name response counter has moved since the
            // last call.
            UpdateCHname();
            if (DSPdata.DeviceAr[DeviceID].GroupCheck != DSPdata.arrDevice[DeviceID].Parameter.GroupID)
            {
                if (!bShowGroupCheck)
                {
                    bShowGroupCheck = true;
                    OnPropertyChanged("bShowGroupCheck");
                    UpdateGroup();
                }
            }
            else
            {
                if (bShowGroupCheck)
                {
                    bShowGroupCheck = false;
                    OnPropertyChanged("bShowGroupCheck");
                    UpdateGroup();
                }
            }

            // The DSTACK voltage is compared with the last value, so the battery control is
            // redrawn only on change; the first nonzero reading always goes through because
            // tmpVolt starts at 0.
            if (ModelData.DeviceTYPE == kStruct.Device_TYPE.DSTACK)
            {
                double Volt= DSPdata.GetDstackVoltate(new kStruct.tag_module_header(DeviceID, 0));
                if (Volt != tmpVolt)
                {
                    tmpVolt = Volt;
                    ctrBattery.SetVolt(DSPdata.GetDstackVoltate(new kStruct.tag_module_header(DeviceID, 0)));
                }
            }
        }

       
        public string bID { get; set; }
        public string bModelName { get; set; }
        public string bDevName { get; set; }
        public string bIP { get; set; }
        public string bMAC { get; set; }
        public string bPing { get; set; }
        public string bVer { get; set; }
        public bool bEditEnable { get; set; }
        public string bEditTag { get; set; }

        public bool bShowPanelEQ { get; set; }

        /// <summary>
        /// The row argument is ignored; this overload just runs the full refresh.
        /// </summary>
        public void UpdateData(int row)
        {
            UpdateData();
        }

      

        /// <summary>
        /// Refreshes every bound text, then runs the ping, status, name, mute and edit-tag updates.
        /// If the sub-model changed, it rebuilds and returns at once, leaving the rest for the next
        /// call.
        /// </summary>
        public void UpdateData()
        {
            if (SubModelID != DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel)
            {
                CreateDevice = false;
                CreateDeviceData();
                return;
            }
            // The shown number is one-based: device index 0 displays as "1#".
            if (bID != (DeviceID + 1).ToString() + "#")
            {
                bID = (DeviceID + 1).ToString() + "#";
                OnPropertyChanged("bID");
            }

            string tmpTitle = ModelData.ProductName;
            if (ModelData.Panel_EQ > 0)
            {
                // Only DSTACK models with a panel EQ get the sub-model suffix, e.g. sub-model 2
                // gives "ProductName (M2)".
                if(ModelData.DeviceTYPE == kStruct.Device_TYPE.DSTACK)
                {
                    tmpTitle = tmpTitle + " (M" + DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel.ToString() + ")";
                }

                // Panel EQ visibility follows only the ON and OFF states; any other state leaves
                // the flag as it is.
                if (DSPdata.DeviceAr[DeviceID].PanelEQenable == kSTATE.ON && !bShowPanelEQ)
                {
                    bShowPanelEQ = true;
                    OnPropertyChanged("bShowPanelEQ");
                }
                else if (DSPdata.DeviceAr[DeviceID].PanelEQenable == kSTATE.OFF && bShowPanelEQ)
                {
                    bShowPanelEQ = false;
                    OnPropertyChanged("bShowPanelEQ");
                }
            }
            else
            {
                if (bShowPanelEQ)
                {
                    bShowPanelEQ = false;
                    OnPropertyChanged("bShowPanelEQ");
                }
            }

            if (bModelName != tmpTitle)
            {
                bModelName = tmpTitle;
                OnPropertyChanged("bModelName");
            }
            if (bDevName != DeviceName)
            {
                bDevName = DeviceName;
                OnPropertyChanged("bDevName");
            }
            if (bIP != DeviceIP)
            {
                bIP = DeviceIP;
                OnPropertyChanged("bIP");
            }
            if (bMAC != DeviceMAC)
            {
                bMAC = DeviceMAC;
                OnPropertyChanged("bMAC");
            }

            string tmpVer = "Firmware Version : " + DeviceVer;
            if (bVer != tmpVer)
            {
                bVer = tmpVer;
                OnPropertyChanged("bVer");
            }


            UpdatePing();

            UpdateStatus();

            UpdateCHname();
            UpdateStatusButton();

            // The edit tag is "edit" only for a device outside any group that UpdateStatus marked
            // editable. It is raised on every call, not only on change.
            if(DeviceGroupID > 0)
            {
                bEditTag = "";
            }
            else
            {
                if(bEditEnable)
                {
                    bEditTag = "edit";
                }
                else
                {
                    bEditTag = "";
                }
            }
            OnPropertyChanged("bEditTag");
        }

        /// <summary>
        /// Only a scene change reloads names here; the group-mode and preset cases do nothing.
        /// </summary>
        public void UpdateData(kStruct.MODULE_TYPE mod)
        {
            switch(mod)
            {
                case kStruct.MODULE_TYPE.GROUPMODE:

                    break;
                case kStruct.MODULE_TYPE.PRESET:
                    break;
                case kStruct.MODULE_TYPE.SCENE:
                    if(inputPort >0)
                    {
                        UpdateInputCHname();
                    }
                    if(outputPort > 0)
                    {
                        UpdateOutputCHname();
                    }
                    break;
            }
        }

       
        /// <summary>
        /// Last shown lag value, shared by both display modes.
        /// </summary>
        int tmpLag = -1;
        private void UpdatePing()
        {
            // The program config flag chooses between the averaged sync lag ("LAG n ms") and the
            // handshake lag ("Ping n ms"); TextBlock_MouseDown flips it.
            if (kStruct.pgmConfig.Spare[(int)kSparse.SHOW_INTERSYNC_PING] > 0)
            {
                if (tmpLag != DSPdata.DeviceAr[DeviceID].DevLagAVG)
                {
                    tmpLag = DSPdata.DeviceAr[DeviceID].DevLagAVG;
                    bPing = "LAG " + tmpLag.ToString() + " ms";
                    OnPropertyChanged("bPing");
                }
            }
            else
            {
                if (tmpLag != DSPdata.DeviceAr[DeviceID].HandShakeLag)
                {
                    tmpLag = DSPdata.DeviceAr[DeviceID].HandShakeLag;
                    bPing = "Ping " + tmpLag.ToString() + " ms";
                    OnPropertyChanged("bPing");
                }

            }
        }

        /// <summary>
        /// The device's name response counter serves as a change marker, so names are reread only
        /// after a new name response.
        /// </summary>
        private void UpdateCHname()
        {
            if (NameUpdateCount != DSPdata.DeviceAr[DeviceID].Response.DevResNameCount)
            {
                NameUpdateCount = DSPdata.DeviceAr[DeviceID].Response.DevResNameCount;
                if (inputPort > 0)
                {
                    UpdateInputCHname();
                }
                if (outputPort > 0)
                {
                    UpdateOutputCHname();
                }
            }
        }

        public void UpdateInputCHname()
        {
            for (int i = 0; i < inputPort; i++)
            {
                // Copying i gives each lambda its own index value; Dispatcher.Invoke lets this run
                // from a non-UI thread.
                int tmpIndex = i;
                Dispatcher.Invoke(() => { txtInputName[tmpIndex].Text = kStruct.trimChartoString(DSPdata.arrDevice[DeviceID].InputData[tmpIndex].name); });

            }
        }

        public void UpdateOutputCHname()
        {
            for (int i = 0; i < outputPort; i++)
            {
                int tmpIndex = i;
                Dispatcher.Invoke(() => { txtOutputName[tmpIndex].Text = kStruct.trimChartoString(DSPdata.arrDevice[DeviceID].OutputData[tmpIndex].name); });

            }
        }

        /// <summary>
        /// The bound text is "mute" only for the DSP mute state; every other state shows "un_mute".
        /// </summary>
        public void UpdateStatusButton()
        {
            string tmpText;
            if (sysMute == kMUTE.DSP_MUTE)
            {
                tmpText = "mute";
            }
            else
            {
                tmpText = "un_mute";
            }
            if (bSYSmute != tmpText)
            {
                bSYSmute = tmpText;
                OnPropertyChanged("bSYSmute");
            }
        }

        /// <summary>
        /// Starts as "un_mute", so the first update raises a change only when the device is muted.
        /// </summary>
        public string bSYSmute { get; set; } = "un_mute";

        /// <summary>
        /// The same list instance is cleared and refilled, so "bDevGroup" is raised by hand after
        /// each refill.
        /// </summary>
        List<lstGroup> devGroup = new List<lstGroup>();
        public List<lstGroup> bDevGroup
        {
            get { return devGroup; }
        }

        /// <summary>
        /// Refills two lists: bDevGroup gets every enabled group, while the combo gets only enabled
        /// groups with this device's model plus enabled group 0. It then selects the device's group
        /// and sets the edit flag. With no groups it returns early, leaving the lists and the edit
        /// flag as they were.
        /// </summary>
        public void UpdateGroup()
        {
            if(ManageGroup.groupCount == 0)
            {
                return;
            }

            devGroup.Clear();

            for (int GrupCount = 0; GrupCount < ManageGroup.groupCount; GrupCount++)
            {
                if (ManageGroup.arrGroupDevice[GrupCount].Status == kStruct.GROUP_STATUS.ENABLE)
                {
                    lstGroup temp = new lstGroup();
                    temp.ID = ManageGroup.arrGroupDevice[GrupCount].ID;
                    temp.Name = ManageGroup.arrGroupDevice[GrupCount].Name;
                    devGroup.Add(temp);
                }
            }

            OnPropertyChanged("bDevGroup");
            cboGroup.Items.Clear();

            // Guards cboGroup_DropDownClosed while SelectedIndex is moved below.
            ResUpdate = true;

            for (int GrupCount = 0; GrupCount < ManageGroup.groupCount; GrupCount++)
            {

                if (ManageGroup.arrGroupDevice[GrupCount].Status == kStruct.GROUP_STATUS.ENABLE)
                {
                    if (DSPdata.arrDevice[DeviceID].ModelData.ID == ManageGroup.arrGroupDevice[GrupCount].ModelData.ID || GrupCount==0)
                    {
                        ComboBoxItem _comboBoxItem = new ComboBoxItem();
                        _comboBoxItem.Content = ManageGroup.arrGroupDevice[GrupCount].Name;
                        _comboBoxItem.DataContext = ManageGroup.arrGroupDevice[GrupCount].ID;
                        _comboBoxItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                        _comboBoxItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                        _comboBoxItem.VerticalAlignment = VerticalAlignment.Stretch;
                        _comboBoxItem.VerticalContentAlignment = VerticalAlignment.Top;
                        cboGroup.Items.Add(_comboBoxItem);
                    }
                }

            }
            // Steps SelectedIndex until an item's group id matches. For items with ids 0, 2, 5 and
            // a device in group 5, it stops at index 2; if no id matches, the last item stays
            // selected.
            for (int i = 0; i < cboGroup.Items.Count; i++)
            {
                cboGroup.SelectedIndex = i;
                if ((int)((System.Windows.Controls.ComboBoxItem)cboGroup.SelectedItem).DataContext ==
                    DSPdata.arrDevice[DeviceID].Parameter.GroupID)
                {
                    break;
                }
            }

            ResUpdate = false;

            // Editing is allowed only when the first combo item is selected and the device is
            // online.
            if (cboGroup.SelectedIndex == 0)
            {
                if (DeviceMode == kStruct.DEV_MODE.ONLINE)
                {
                    bEditEnable = true;
                }
                else
                {
                    bEditEnable = false;
                }
            }
            else
            {
                bEditEnable = false;
            }
            OnPropertyChanged("bEditEnable");
        }


       


       
        /// <summary>
        /// Pushes one frame of level data to the meters; the host calls it repeatedly. It returns
        /// early before a build finishes, or while the module layer is not ready. When the device
        /// is not online it only refreshes status on the UI thread. Each channel is awaited in
        /// turn, and any exception ends that side's pass without reaching the caller.
        /// </summary>
        public async void UpdateVU(int devID)
        {
            if (!CreateDevice)
            {
                return;
            }

            if (!ConnDSP.CreateDeviceModule)
            {
                return;
            }

            if (DSPdata.arrDevice[DeviceID].dev_Mode != kStruct.DEV_MODE.ONLINE)
            {
                Dispatcher.Invoke(() => UpdateStatus());
                return;
            }

            // The detail response counter acts as a change marker for mute and names, so both are
            // refreshed only after a new response.
            if (DeviceUpdateCount != DSPdata.DeviceAr[DeviceID].Response.RESdetail)
            {
                DeviceUpdateCount = DSPdata.DeviceAr[DeviceID].Response.RESdetail;
                UpdateStatusButton();
                UpdateCHname();
            }

            if (EnableINPUTvu)
            {
                try
                {
                    // Models with plain input meters read the HA level array; the rest read the
                    // input AFL levels.
                    if (InputVUnum > 0)
                    {


                        for (int i = 0; i < CreateInputVUsuccess; i++)
                        {
                            await UpdateInputVU(i, DSPdata.arrDevice[DeviceID].DSPlevel.HAlevel[i]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < CreateInputVUsuccess; i++)
                        {
                            await UpdateInputVU(i, DSPdata.arrDevice[DeviceID].DSPlevel.INPUT_AFLlevel[i]);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }

            if (EnableOUTPUTvu)
            {



                try
                {


                    for (int i = 0; i < CreateOutputVUsuccess; i++)
                    {

                        bool tmpLimits = false;
                        // PeakLimit draws limit mode when the limiter reports a level or its
                        // bypass value is 0; DynamicLimit does so when the level is above 0 or
                        // bypass is 1. Any other format never uses limit mode.
                        switch (limitFormat)
                        {
                            case LimiterFormat.PeakLimit:
                                if (DSPdata.arrDevice[DeviceID].DSPlevel.OutputLimit[i] > 0 || DSPdata.arrDevice[DeviceID].OutputData[i].peak_limit.bypass == 0)
                                {
                                    tmpLimits = true;
                                }
                                break;
                            case LimiterFormat.DynamicLimit:
                                if (DSPdata.arrDevice[DeviceID].DSPlevel.OutputLimit[i] > 0 || DSPdata.arrDevice[DeviceID].OutputData[i].peak_limit.bypass == 1)
                                {
                                    tmpLimits = true;
                                }
                                break;
                        }



                        if (tmpLimits)
                        {
                            // Limit mode always draws the AFL level, together with the limiter
                            // level.
                            sbyte tmpLevel = DSPdata.arrDevice[DeviceID].DSPlevel.OUTPUT_AFLlevel[i];
                            sbyte tmpLimit = DSPdata.arrDevice[DeviceID].DSPlevel.OutputLimit[i];
                            if (OutputVU[i] != null)
                            {
                                await UpdateOutputVU(i, tmpLevel, tmpLimit);
                            }
                        }
                        else
                        {
                            // Without limit mode, AFL levels are used when the model has AFL
                            // output meters; otherwise PFL levels are used.
                            if (ModelData.Output_VU_afl > 0)
                            {
                                tmpOutputVU[i] = DSPdata.arrDevice[DeviceID].DSPlevel.OUTPUT_AFLlevel[i];
                            }
                            else
                            {
                                tmpOutputVU[i] = DSPdata.arrDevice[DeviceID].DSPlevel.OUTPUT_PFLlevel[i];
                            }
                            if (OutputVU[i] != null)
                            {
                                await UpdateOutputVU(i, tmpOutputVU[i]);
                            }
                        }
                    }
                }
                catch
                {

                }
            }

        }

     


        /// <summary>
        /// Clamps the level to the meter's 0–96 range on the UI thread, e.g. -5 becomes 0 and 120
        /// becomes 96. Indexes at or past inputPort are ignored. It always returns true.
        /// </summary>
        private async Task<bool> UpdateInputVU(int chindex, int drLevel)
        {
            await Task.Run(() =>
            {

                Dispatcher.Invoke(() => {



                    if (drLevel > 96)
                    {
                        drLevel = 96;
                    }
                    else if (drLevel < 0)
                    {
                        drLevel = 0;
                    }

                    if (chindex < inputPort)
                    {
                        InputVU[chindex].posvalue = drLevel;
                    }
                });

            });

            return true;
        }

        private async Task<bool> UpdateOutputVU(int chindex, int drLevel)
        {
            // Returns false before touching the meter when the index is above the built count.
            if (CreateOutputVUsuccess < chindex)
            {
                return false;
            }

            await Task.Run(() =>

            {

                Dispatcher.Invoke(() =>
                {

                    if (drLevel > 96)
                    {
                        drLevel = 96;
                    }
                    else if (drLevel < 0)
                    {
                        drLevel = 0;
                    }

                    // Clearing isLimit makes the meter drop any limiter mark left from an earlier
                    // limit-mode frame.
                    OutputVU[chindex].isLimit = false;
                    OutputVU[chindex].posvalue = drLevel;

                });


            });

            return true;
        }

        /// <summary>
        /// Clamps both levels to 0–96 off the UI thread, then sets the limit mark and level on the
        /// UI thread; drLevel 100 and lmLevel -3 become 96 and 0.
        /// </summary>
        private async Task<bool> UpdateOutputVU(int chindex, int drLevel, int lmLevel)
        {
            if (CreateOutputVUsuccess < chindex)
            {
                return false;
            }
            await Task.Run(() =>
            {

                if (drLevel > 96)
                {
                    drLevel = 96;
                }
                else if (drLevel < 0)
                {
                    drLevel = 0;
                }

                if (lmLevel > 96)
                {
                    lmLevel = 96;
                }
                else if (lmLevel < 0)
                {
                    lmLevel = 0;
                }

                if (chindex < OutputVU.Length)
                {

                    Dispatcher.Invoke(() =>
                    {
                        OutputVU[chindex].isLimit = true;
                        OutputVU[chindex].LimitValue = lmLevel;
                        OutputVU[chindex].posvalue = drLevel;

                    });
                }
            });

            return true;
        }

        /// <summary>
        /// The group chosen in the settings dialog, handled as the group combo's choice: by MAC,
        /// then the combo is refilled and the host told.
        /// </summary>
        private void GroupEdit(int DevID, int groupID, Transfer_TYPE TransType)
        {
            // The TransType argument here is the dialog's value; it shadows the field of the same
            // name.
            DSPcore.lib.ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[DevID].devMACstring, groupID, TransType);
            UpdateGroup();

            if (evnGroupChange != null)
            {
                evnGroupChange(DevID, groupID);
            }
        }

        /// <summary>
        /// Transfer choice for a group change. cboGroup_DropDownClosed sets a default, and the
        /// transfer dialog may overwrite it through GetTransType before the group is applied.
        /// </summary>
        private Transfer_TYPE TransType;
        private void GetTransType(Transfer_TYPE value)
        {
            TransType = value;
        }


        private void ShowSetting()
        {
            // If device detail isn't loaded, it is requested and the UI thread waits 100 ms before
            // the dialog opens.
            if (DSPdata.arrDetail[DeviceID].Detail_State != kSTATE.ON)
            {
                DSPdata.DSPtask.GetDeviceDetail(DeviceID, true);
                Thread.Sleep(100);
            }

            ConnDSP.LoadScene(DeviceID);
            // The dialog's group, firmware and panel EQ events are routed through this control;
            // after the modal dialog closes, UpdateData refreshes the card.
            WindowsUI.frmDeviceSetting frmSetting = new WindowsUI.frmDeviceSetting(DeviceID);
            frmSetting.evnGroupEdit += new WindowsUI.frmDeviceSetting.ValueGroupEdit(GroupEdit);
            frmSetting.evnUpdate += new WindowsUI.frmDeviceSetting.ValuePath(UPDate);
            frmSetting.evnUpdateList += new WindowsUI.frmDeviceSetting.FwFirmwareList(cmdUpdateFwList);
            frmSetting.evnShowPanelEQ += new WindowsUI.frmDeviceSetting.ShowSubFrm(ShowEQ_Panel);
            frmSetting.ShowDialog();
            UpdateData();
        }

        private void ShowEQ_Panel(kStruct.tag_module_header hdr)
        {
            // Forwards the request only once the device's scene is marked loaded.
            if(DSPdata.arrDevice[DeviceID].SceneLoaded == 0)
            {
                return;
            }
            
            if (evnDeviceSetting != null)
            {
                evnDeviceSetting(hdr);
            }
        }

        private void cmdUpdateFwList(int devID, int listIDX, int FwID)
        {
            if (evnUpdateList != null)
            {
                evnUpdateList(devID, listIDX, FwID);
            }
        }
        


        private void ShowEQH()
        {
            // Clears the loaded mark before reloading the scene, so ShowEQ_Panel forwards nothing
            // until the mark is set again.
            DSPdata.arrDevice[DeviceID].SceneLoaded = 0;
            ConnDSP.LoadScene(DeviceID);
            WindowsUI.frmDSPicoEQH frmEQH = new WindowsUI.frmDSPicoEQH();
            frmEQH.DeviceID = DeviceID;
            frmEQH.CtrSetup(new kStruct.tag_module_header(DeviceID, 0));
            frmEQH.evnSaveFile += new WindowsUI.frmDSPicoEQH.SaveEQdata(SaveEQH);
            frmEQH.evnLoadFile += new WindowsUI.frmDSPicoEQH.SaveEQdata(LoadEQH);
            // The handler drops the local reference once the modal dialog closes.
            frmEQH.Closed += (object sen, EventArgs args) =>
            {
                frmEQH = null;
            };

            frmEQH.ShowDialog();
        }



        private void SaveEQH(int ID, IOside IOside)
        {
            if (evnEQHSaveFile != null)
            {
                // The header's middle two fields are zero; only device id and side vary.
                evnEQHSaveFile.Invoke(new kStruct.tag_module_header(ID, 0, 0, IOside));
            }
        }
        private void LoadEQH(int ID, IOside IOside)
        {
            if (evnEQHLoadFile != null)
            {
                evnEQHLoadFile.Invoke(new kStruct.tag_module_header(ID, 0, 0, IOside));
            }
        }

        private void UPDate(string ip, string firmwarepath, int dspID)
        {
            if (evnUpdate != null)
            {
                evnUpdate(ip, firmwarepath, dspID);
            }
        }

        private void cmdSYSmute_Click(object sender, RoutedEventArgs e)
        {
            // Sends the system mute command for this device, then redraws the mute text from the
            // shared status.
            DSPcore.lib.ManageDSP.SYS_MUTE(DeviceID);
            UpdateStatusButton();
        }



        private void cmdGPIO_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void labStatus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sets the identity target to this device while the label is pressed; release or
            // pointer leave sets it to 255, so dragging off the label also ends it.
            ConnDSP.DeviceIdentity = DeviceID;
        }

        private void labStatus_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ConnDSP.DeviceIdentity = 255;
        }

        private void labStatus_MouseLeave(object sender, MouseEventArgs e)
        {
            ConnDSP.DeviceIdentity = 255;
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flips between the two lag displays and refreshes right away, so the ping text
            // switches on click.
            if (kStruct.pgmConfig.Spare[(int)kSparse.SHOW_INTERSYNC_PING] > 0)
            {
                kStruct.pgmConfig.Spare[(int)kSparse.SHOW_INTERSYNC_PING] = 0;
            }
            else
            {
                kStruct.pgmConfig.Spare[(int)kSparse.SHOW_INTERSYNC_PING] = 1;
            }
            UpdateData();
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            // Editing is offered only to devices outside any group (group id 0).
            if (DSPdata.arrDevice[DeviceID].Parameter.GroupID == 0)
            {
                if (evnDeviceEdit != null)
                {
                    evnDeviceEdit(DeviceID);
                }
            }
        }

        private void cmdSetting_Click(object sender, RoutedEventArgs e)
        {
            // Ctrl+click opens the EQH dialog: directly when VUrateRDY equals 24 or the
            // over-VU-rate config is set, otherwise after a login prompt that needs a valid
            // result, an admin or higher user and a client id equal to this PC's CPU id string. A
            // plain click opens the settings dialog.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (kStruct.VUrateRDY == 24 || ConnPC.CheckPCconfig(kStruct.PGMconfigType.OverVuRate))
                {
                    ShowEQH();
                    return;
                }

                if (kStruct.EnableEQH && kStruct.OnlineRDY)
                {
                    WindowsUI.frmMessageBox message = new WindowsUI.frmMessageBox();
                    message.showMessage(WindowsUI.typeMessage.CONFIRM_PROGRAM);
                    message.ShowDialog();
                    if (message.result == WindowsUI.ResultMessage.ok)
                    {
                        byte tmpEDIT = ConnServer.CheckUserlogin(message.resUsername, message.resPassword);
                        message = null;

                        if (tmpEDIT > 0 && kStruct.pgmConfig.UserData.user_type >= kStruct.UserType.Admin)
                        {
                            if (kStruct.pgmConfig.UserData.client_id == kStruct.CPUID_string)
                            {
                                ShowEQH();
                                return;
                            }
                            else
                            {
                                WindowsUI.frmMessageBox message0 = new WindowsUI.frmMessageBox();
                                message0.showMessage("Error", "this device cannot use this function");
                                message0.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            WindowsUI.frmMessageBox message2 = new WindowsUI.frmMessageBox();
                            message2.showMessage(WindowsUI.typeMessage.UsernamePasswordError);
                            message2.ShowDialog();
                        }
                    }

                }
            }
            else
            {

                ShowSetting();
            }
        }

        private void cmdShowPanelEQ_Click(object sender, RoutedEventArgs e)
        {
            // Unlike ShowEQ_Panel, this sends the panel EQ request without checking that the scene
            // is loaded.
            kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(DeviceID, 0, 0, IOside.PanelEQ);
            if (evnDeviceSetting != null)
            {
                evnDeviceSetting(tmpHdr);
            }
        }

        /// <summary>
        /// After confirmation, sends the current data to the device and sets its group to the
        /// pending group, all off the UI thread. It then records that group locally, resets the
        /// group's members, refreshes the combo and notifies the host. The progress bar is finished
        /// only on the confirmed path.
        /// </summary>
        private async void cmdJoinGroup_Click(object sender, RoutedEventArgs e)
        {
                WindowsUI.frmMessageBox message = new WindowsUI.frmMessageBox();
                message.showMessage(WindowsUI.typeMessage.JoinGroup);
                message.ShowDialog();
                if (message.result == WindowsUI.ResultMessage.ok)
                {
                    // The header's third field carries the pending group id, so the host's scene
                    // command targets that group.
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(DeviceID, 0, DSPdata.DeviceAr[DeviceID].GroupCheck);

                kStruct.ProcBar.TabValue = 0.2;
                kStruct.ProcBar.Header = "Join Group";
                kStruct.ProcBar.Content = "Sending Data to DSP ...";

                await Task.Run(() =>
                    {
                        ManageDSP.SendCurrentDataToDevice(tmpHdr);
                        ManageDSP.SetDSPgroup(DeviceID, DSPdata.DeviceAr[DeviceID].GroupCheck);
                        // The group id is stored as a byte, so the pending id must fit 0–255.
                        DSPdata.arrDevice[DeviceID].Parameter.GroupID = (byte)DSPdata.DeviceAr[DeviceID].GroupCheck;
                        ManageGroup.GroupAr[DSPdata.arrDevice[DeviceID].Parameter.GroupID].GroupMemberReset();
                        // UpdateGroup touches the combo, so it is marshalled to the UI thread from
                        // the background task.
                        Dispatcher.Invoke(() => { UpdateGroup(); });

                    });
                if (evnTools != null)
                {
                    evnTools(tmpHdr, kStruct.MODULE_TYPE.GROUPMODE, kCOMMAND.SET_SCENE);
                }
                   
                    kStruct.ProcBar.Finish();
                }
           
        }




        private void cboGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }



        private void cboGroup_DropDownClosed(object sender, EventArgs e)
        {
            // Ignores closes while UpdateGroup is selecting items, and closes with nothing
            // selected.
            if (ResUpdate)
            {
                return;
            }
            var item = (ComboBoxItem)cboGroup.SelectedItem;
            if(item ==null)
            {
                return;
            }
            
            int tmpID = (int)(item.DataContext);
            // Only an actual change of group is applied; picking the current group does nothing.
            if (DSPdata.arrDevice[DeviceID].Parameter.GroupID != tmpID)
            {
                // Joining a group defaults to the system buffer, and the transfer dialog may
                // replace that choice before it is used. Choosing group 0 disables the buffer and
                // restores the edit tag.
                if (tmpID != 0)
                {
                    TransType = Transfer_TYPE.SYSTEM_BUFFER;
                    WindowsUI.frmGroupTransfer GroupTransfer = new WindowsUI.frmGroupTransfer();
                    GroupTransfer.evnTransValue += new WindowsUI.frmGroupTransfer.TransValue(GetTransType);
                    GroupTransfer.ShowDialog();
                    bEditTag = "";
                }
                else
                {
                    TransType = Transfer_TYPE.DISABLE_BUFFER;
                    bEditTag = "edit";
                }
                OnPropertyChanged("bEditTag");

                // The device is identified to the group manager by its MAC string; the combo is
                // refilled before the host is told.
                DSPcore.lib.ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[DeviceID].devMACstring, tmpID, TransType);
                UpdateGroup();

                if (evnGroupChange != null)
                {
                    evnGroupChange(DeviceID, tmpID);
                }
            }

        }


    }

}
