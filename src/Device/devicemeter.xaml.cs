/*
 * Shows the live state of one DSP device selected by modData.DeviceID, reading all of it from the
 * shared DSPdata.arrDevice entry and ManageGroup, never from its own copy. UpdateData sizes the
 * device counts, builds the input/output VU, protection status and GPIO child controls, sets the
 * enable flags, and then calls updateStatus and updateContent. updateStatus, updateContent and
 * UpdateVU only refresh controls that already exist, so they depend on UpdateData having run first
 * for the current counts. Mute, GPO and system-mute actions go out through ManageDSP, and every
 * action except the GPO toggle then redraws the mute state.
 */
using static DSPcore.lib.kStruct;
using DSPcore.lib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static DSPcore.lib.BaseRawLib;
using System.Net.NetworkInformation;
using System.Security.Authentication.ExtendedProtection;
using System.Windows.Interop;
using System.Diagnostics.Eventing.Reader;
using static DSPcore.lib.DataStruct;

namespace DSP.Controls.Device
{
    public partial class DeviceMeter : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every property and loop below indexes DSPdata.arrDevice with DeviceID, so this must be
        /// assigned before any update method runs.
        /// </summary>
        public tag_module_header modData;
        private DstackModel subModel;

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The device entry is re-read on each access, so the three shortcuts below always reflect
        /// the current contents of DSPdata.arrDevice.
        /// </summary>
        private Device_Model devModel
        {
            get
            {
                return DSPdata.arrDevice[modData.DeviceID].ModelData;
            }
        }

        private DSPdata.tag_status devStatus
        {
            get
            {
                return DSPdata.arrDevice[modData.DeviceID].DSPstatus;
            }
        }

        private EXTmodel devModule
        {
            get
            {
                return DSPdata.arrDevice[modData.DeviceID].EXTmodule;
            }
        }

        /// <summary>
        /// Larger of the GPI and GPO counts. For example, GPI 4 and GPO 8 gives 8 rows, each row
        /// holding one input and one output.
        /// </summary>
        private int gpioNum
        {
            get
            {
                if (devModel.GPI > devModel.GPO) { return devModel.GPI; }
                return devModel.GPO;
            }
        }

        /// <summary>
        /// These start empty so that the Length comparisons in CreateVU and UpdateData trigger the
        /// first build as soon as a count is above zero.
        /// </summary>
        ctrVUstatus[] inputVU = new ctrVUstatus[0];
        ctrVUstatus[] outputVU = new ctrVUstatus[0];
        ctrStatus[] outputStatus = new ctrStatus[0];
        ctrGPIO[] GPIO = new ctrGPIO[0];

        /// <summary>
        /// Set by UpdateData, these counts bound the channel loops in updateContent, updateStatus
        /// and UpdateVU.
        /// </summary>
        private int inputNum = 0;
        private int outputNum = 0;

        /// <summary>
        /// UpdateData calls CreateVU only when either value differs from the freshly read port
        /// count. This class only reads these two fields.
        /// </summary>
        public int tmpInputNum = 0;
        public int tmpOutputNum = 0;

        /// <summary>
        /// When true, meters are driven with UpdateDbVU. When false, they use UpdateLogVU.
        /// </summary>
        private bool vuDBtype = false;

        /// <summary>
        /// These flags guard every loop that indexes inputVU or outputVU. When a flag is false, the
        /// matching array may not match the port count, so the loops skip it.
        /// </summary>
        private bool inVUenable = false;
        private bool outVUenable = false;

        public DeviceMeter()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// Decides visibility and, when the channel count changed, rebuilds the VU rows. Each new
        /// row is wired to the mute handler for its side.
        /// </summary>
        private void CreateVU()
        {
            inVUenable = false;
            //Input VU
            if ((devModel.Input_VU > 0) || devModel.Input_VU_afl > 0)
            {
                if (inputNum > 0)
                {
                    inVUenable = true;
                }
            }

            if (inVUenable == false)
            {
                borInputLable.Visibility = Visibility.Collapsed;
                borInputVU.Visibility = Visibility.Collapsed;
            }
            else
            {
                borInputLable.Visibility = Visibility.Visible;
                borInputVU.Visibility = Visibility.Visible;

                // The rows are rebuilt only when the count changes, so existing controls and their
                // mute subscriptions survive repeated calls. Channel names are then refreshed by
                // updateContent.
                if (inputNum != inputVU.Length)
                {
                    stkInputVU.Children.Clear();

                    Array.Resize(ref this.inputVU, inputNum);

                    for (int i = 0; i < inputNum; i++)
                    {
                        string tmpName = new string(DSPdata.arrDevice[modData.DeviceID].InputData[i].name);

                        inputVU[i] = new ctrVUstatus();
                        inputVU[i].vuChannel = i;
                        inputVU[i].chContent = kStruct.trimChartoString(tmpName);
                        // Clicking mute on a row reports its channel index back to inputMute.
                        inputVU[i].evnMute += new ctrVUstatus.muteChannel(inputMute);

                        stkInputVU.Children.Add(inputVU[i]);
                    }
                }
            }

            //Output VU
            outVUenable = false;
            if ((devModel.Output_VU > 0) || devModel.Output_VU_afl > 0)
            {
                if (outputNum > 0)
                {
                    outVUenable = true;
                }
            }

            if (outVUenable == false)
            {
                borOutputVU.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                borOutputVU.Visibility = Visibility.Visible;

                // Same rule as for inputs: an unchanged count keeps the existing rows.
                if (outputNum != outputVU.Length)
                {
                    stkOutputVU.Children.Clear();

                    outputVU = new ctrVUstatus[outputNum];

                    for (int i = 0; i < outputNum; i++)
                    {
                        string tmpName = new string(DSPdata.arrDevice[modData.DeviceID].OutputData[i].name);

                        outputVU[i] = new ctrVUstatus();
                        outputVU[i].vuChannel = i;
                        outputVU[i].chContent = kStruct.trimChartoString(tmpName);

                        outputVU[i].evnMute += new ctrVUstatus.muteChannel(outpuMute);

                        stkOutputVU.Children.Add(outputVU[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Each call sets the dB/log mode, reads the port counts, rebuilds any child panel whose
        /// size changed, and finally refreshes status and text.
        /// </summary>
        public void UpdateData()
        {
            // Only these three device types get dB-scaled meters. Every other type uses the log
            // scale.
            if ((devModel.DeviceTYPE == Device_TYPE.NO_DATA) || (devModel.DeviceTYPE == Device_TYPE.MIXER) || (devModel.DeviceTYPE == Device_TYPE.SIGNAL_CONDITIONER))
            {
                vuDBtype = true;
            }
            else
            {
                vuDBtype = false;
            }

            /////////Create VU controls///////////
            inputNum = DSPdata.GetInputPort(modData);
            outputNum = DSPdata.GetOutputPort(modData);

            // CreateVU runs only when either count differs from the stored tmp values.
            if ((tmpInputNum != inputNum) || (tmpOutputNum != outputNum))
            {
                CreateVU();
            }

            //////Create Module////////
            //Protec
            if (devModule.protecModule > 0)
            {
                grdStatus.Visibility = Visibility.Visible;

                // One status row per protection channel. The rows are rebuilt only when
                // protecChannel changes.
                if (devModule.protecChannel != outputStatus.Length)
                {
                    stkStatus.Children.Clear();

                    outputStatus = new ctrStatus[devModule.protecChannel];

                    for (int i = 0; i < devModule.protecChannel; i++)
                    {
                        outputStatus[i] = new ctrStatus();

                        stkStatus.Children.Add(outputStatus[i]);
                    }
                }


                // The ON button appears only when the lookup table entry for this module index is
                // 1.
                if (kStruct.ProtecModelPower[devModule.protecModule] == 1)
                {
                    cmdON.Visibility = Visibility.Visible;
                }
                else
                {
                    cmdON.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                grdStatus.Visibility = Visibility.Collapsed;
                cmdON.Visibility = Visibility.Collapsed; ;
            }

            //GPIO
            if (gpioNum > 0)
            {
                grdGPIO.Visibility = Visibility.Visible;
                grdCMDgpio.Visibility = Visibility.Visible;

                // The GPIO panel is rebuilt only when the row count changes. Each row reports GPO
                // clicks to gpoTick.
                if (gpioNum != GPIO.Length)
                {
                    stkgpio.Children.Clear();

                    GPIO = new ctrGPIO[gpioNum];

                    for (int i = 0; i < gpioNum; i++)
                    {
                            GPIO[i] = new ctrGPIO();
                            GPIO[i].GPIONUM = i;
                            // Labels are zero-padded to three digits, so row 7 becomes "GPI 007"
                            // and "GPO 007".
                            GPIO[i].gpiName = "GPI " + i.ToString("000");
                            GPIO[i].gpoName = "GPO " + i.ToString("000");
                            GPIO[i].evnGPO += new ctrGPIO.GPOtrig(gpoTick);

                            stkgpio.Children.Add(GPIO[i]);
                    }
                }
            }
            else
            {
                grdGPIO.Visibility = Visibility.Collapsed;
                grdCMDgpio.Visibility = Visibility.Collapsed;
            }

            // Status is pushed before the header text and channel names. Both read from the
            // controls just built above.
            this.updateStatus();
            this.updateContent();
        }

        /// <summary>
        /// These are bound through DataContext = this. Their setters raise nothing, so
        /// updateContent raises PropertyChanged for each one explicitly.
        /// </summary>
        public String? bDeviceName { get; set; }
        public String? bIP { get; set; }
        public String? bModel { get; set; }
        public String? bGroup { get; set; }

        public void updateContent()
        {
            bDeviceName = DSPdata.arrDevice[modData.DeviceID].devName;
            bIP = DSPdata.arrDevice[modData.DeviceID].devIPstring;
            bModel = DSPdata.arrDevice[modData.DeviceID].ModelData.ModelName;
            // The group name comes from ManageGroup.arrGroupDevice, indexed by the device's
            // GroupID.
            bGroup = ManageGroup.arrGroupDevice[DSPdata.arrDevice[modData.DeviceID].Parameter.GroupID].Name;
            OnPropertyChanged("bDeviceName");
            OnPropertyChanged("bIP");
            OnPropertyChanged("bModel");
            OnPropertyChanged("bGroup");

            // Channel names are re-read on every call, so a renamed channel updates without
            // rebuilding its row.
            if (inVUenable == true)
            {
                for (int i = 0; i < inputNum; i++)
                {
                    string tmpName = new string(DSPdata.arrDevice[modData.DeviceID].InputData[i].name);

                    inputVU[i].chContent = kStruct.trimChartoString(tmpName);
                }
            }

            if (outVUenable == true)
            {
                for (int i = 0; i < outputNum; i++)
                {
                    string tmpName = new string(DSPdata.arrDevice[modData.DeviceID].OutputData[i].name);

                    outputVU[i].chContent = kStruct.trimChartoString(tmpName);
                }
            }
        }
        /// <summary>
        /// Copies the current mute, GPIO, protection and supply-voltage values from the device
        /// entry onto the existing controls.
        /// </summary>
        public void updateStatus()
        {
            ////SYS Mute////
            if (DSPdata.arrDevice[modData.DeviceID].DSPstatus.sys_mute == kMUTE.DSP_UNMUTE)
            {
                // The Tag holds the word opposite to the current state: an unmuted system gets
                // "mute" and a muted one gets "un_mute".
                cmdSYSmute.Tag = "mute";
            }
            else
            {
                cmdSYSmute.Tag = "un_mute";
            }


            //Update Input VU 
            if ((inputNum > 0)&&(inVUenable==true))
            {
                for (int i = 0; i < inputNum; i++)
                {
                    inputVU[i].Mute = DSPdata.arrDevice[modData.DeviceID].DSPstatus.inMute[i];
                }
            }

            if ((outputNum > 0)&&(outVUenable==true))
            {
                for (int i = 0; i < outputNum; i++)
                {
                    outputVU[i].Mute = DSPdata.arrDevice[modData.DeviceID].DSPstatus.outMute[i];
                }
            }

            //GPIO
            if (gpioNum > 0)
            {
                // The loop runs over the built row count and reads GPI[i] and GPO[i] at the same
                // index for each row.
                for (int i = 0; i < GPIO.Length; i++)
                {
                    GPIO[i].gpiData = DSPdata.arrDevice[modData.DeviceID].GPI[i];
                    GPIO[i].gpoData = DSPdata.arrDevice[modData.DeviceID].GPO[i];
                }
            }
            //Module
            if (devModule.protecModule > 0)
            {
                // The row count is the protecChannel value from the last rebuild. The clip, protec
                // and temp arrays are read at each row index.
                for (int i = 0; i < this.outputStatus.Length; i++)
                {
                    outputStatus[i].clip = devStatus.clip[i];
                    outputStatus[i].prot = devStatus.protec[i];
                    outputStatus[i].temp = devStatus.temp[i];
                }
            }

            // The unit is appended directly to the number, so a vac of 230 displays as "230VAC".
            txtVac.Text = DSPdata.arrDevice[modData.DeviceID].DSPstatus.vac.ToString() + "VAC";
            txtVdc.Text = DSPdata.arrDevice[modData.DeviceID].DSPstatus.vdc.ToString() + "VDC";

        }

        /// <summary>
        /// Pushes the current level bytes to each meter. It only touches rows that UpdateData has
        /// already built and enabled.
        /// </summary>
        public void UpdateVU()
        {
            if (inVUenable == true)
            {
                for (int i = 0; i < inputNum; i++)
                {
                    sbyte level;
                    //input VU
                    if (devModel.Input_VU > 0)
                    {
                        level = DSPdata.arrDevice[modData.DeviceID].DSPlevel.HAlevel[i];
                    }
                    else
                    {
                        level = DSPdata.arrDevice[modData.DeviceID].DSPlevel.INPUT_AFLlevel[i];
                    }

                    if (vuDBtype == true)
                    {
                        inputVU[i].UpdateDbVU(level);
                    }
                    else
                    {
                        inputVU[i].UpdateLogVU(level);
                    }
                }
            }

            if (outVUenable == true)
            {
                for (int i = 0; i < outputNum; i++)
                {
                    //Output VU
                    if (vuDBtype == true)
                    {
                        outputVU[i].UpdateDbVU(DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[i]);
                    }
                    else
                    {
                        outputVU[i].UpdateLogVU(DSPdata.arrDevice[modData.DeviceID].DSPlevel.OUTPUT_AFLlevel[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a header for this device and channel with a third argument of 0, sends the input
        /// mute through ManageDSP, then redraws the mute states.
        /// </summary>
        private void inputMute(int ch)
        {
            // Output mutes pass IOside.Output so the header addresses the output side instead.
            tag_module_header data = new tag_module_header(modData.DeviceID, ch, 0);

            DSPcore.lib.ManageDSP.INPUT_MUTE(data);

            updateStatus();
        }

        private void outpuMute(int ch)
        {
            tag_module_header data = new tag_module_header(modData.DeviceID, ch, 0, IOside.Output);

            DSPcore.lib.ManageDSP.OUTPUT_MUTE(data);

            updateStatus();
        }

        /// <summary>
        /// The data argument is not read. The stored GPO byte toggles between 0 and 255, and any
        /// nonzero value becomes 0. The device's whole GPO set is then sent by device ID.
        /// </summary>
        private void gpoTick(int gpoNum, byte data)
        {
            if (DSPdata.arrDevice[modData.DeviceID].GPO[gpoNum]==0)
            {
                DSPdata.arrDevice[modData.DeviceID].GPO[gpoNum] = 255;
            }
            else
            {
                DSPdata.arrDevice[modData.DeviceID].GPO[gpoNum] = 0;
            }

            DSPcore.lib.ManageDSP.SYS_SEND_GPO(modData.DeviceID);
        }
        /// <summary>
        /// Toggles the system mute through ManageDSP, then redraws so the button Tag follows the
        /// new state.
        /// </summary>
        private void cmdSYSmute_Click(object sender, RoutedEventArgs e)
        {
            ManageDSP.SYS_MUTE(modData.DeviceID);
            updateStatus();
        }

        /// <summary>
        /// These four handlers only swap which button of each open/close pair is visible.
        /// </summary>
        private void cmdGPIOClose_Click(object sender, RoutedEventArgs e)
        {
            cmdGPIOopen.Visibility = Visibility.Visible;
            cmdGPIOClose.Visibility = Visibility.Collapsed;
        }
        private void cmdGPIOopen_Click(object sender, RoutedEventArgs e)
        {
            cmdGPIOClose.Visibility = Visibility.Visible;
            cmdGPIOopen.Visibility = Visibility.Collapsed;
        }
        private void cmdStatusOpen_Click(object sender, RoutedEventArgs e)
        {
            cmdStatusClose.Visibility = Visibility.Visible;
            cmdStatusOpen.Visibility = Visibility.Collapsed;
        }
        private void cmdStatusClose_Click(object sender, RoutedEventArgs e)
        {
            cmdStatusOpen.Visibility = Visibility.Visible;
            cmdStatusClose.Visibility = Visibility.Collapsed;
        }
    }
}
