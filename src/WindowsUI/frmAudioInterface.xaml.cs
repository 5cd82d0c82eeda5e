/*
 * A window that shows one DSP device's channels: one HActrl per input port and one GainSliderHor
 * per output port, sized from the device model data. Outside requests and theme changes do not
 * touch the controls directly. They record a pending MODULE_TYPE, and a DispatcherTimer applies it
 * on the dispatcher thread at its next tick. The same tick also reloads every channel when the
 * device's loaded scene changes. The user can rename the device by double-clicking its name, and
 * each commit path sends the name through ManageDSP.SET_DEVICE_NAME.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;

using DSP.Controls.DSPmodule;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using DSPcore.lib;
using static DSPcore.lib.kStruct;
using DSP.Controls.Themes;
using DSP.Controls.HeadAmp;
using System.Runtime.CompilerServices;

namespace DSP.Controls.WindowsUI
{
    public partial class frmAudioInterface : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public String bFrmTitle { get; set; } = "Interface Controllor";
        /// <summary>
        /// The tick interval is pgmConfig.VUrate in milliseconds; for example, a VUrate of 50 gives
        /// a tick every 50 ms. The timer starts in Window_Loaded and stops in Window_Closed.
        /// </summary>
        DispatcherTimer UpdateCtrVU = new DispatcherTimer();

        /// <summary>
        /// Only wires the timer; no device is loaded and no channels are built. Those steps happen
        /// only in the header overload.
        /// </summary>
        public frmAudioInterface()
        {
            InitializeComponent();
            DataContext = this;
            UpdateCtrVU.Tick += new EventHandler(updateVU_Tick);
            UpdateCtrVU.Interval = new TimeSpan(0, 0, 0, 0, (int)pgmConfig.VUrate);
        }

        DSP_Responce DSP_RES;
        MODULE_TYPE DSP_MODULE;

        /// <summary>
        /// Opacity starts at 0 so Window_Loaded can fade the window in. ModelData has to be fetched
        /// before CreateChannel because its port counts size the channel arrays. CurrentScene
        /// records the scene that each tick compares against.
        /// </summary>
        public frmAudioInterface(tag_module_header hdr)
        {
            InitializeComponent();
            DataContext = this;
            Opacity = 0;
            UpdateCtrVU.Tick += new EventHandler(updateVU_Tick);
            UpdateCtrVU.Interval = new TimeSpan(0, 0, 0, 0, (int)pgmConfig.VUrate);

            moddata = hdr;
            CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
            ConnDSP.LoadScene(moddata.DeviceID);
            ModelData = DSPdata.GETmodelData(moddata);
            ProcBar.INCtab();
            CreateChannel();
        }


        tag_module_header moddata;
        Device_Model ModelData;
        bool StartingUP;

        /// <summary>
        /// This only records the request; the next tick does the work. A second call before that
        /// tick replaces the first, except the owner's meter refresh, which leaves a waiting
        /// command in place.
        /// </summary>
        public void cmdUpdate(DSP_Responce res)
        {
            DSP_RES = res;
        }

        /// <summary>
        /// Example: with ThemeChanged pending, an UpdateVUmeter call fails the condition and
        /// ThemeChanged stays. With NONE pending, the meter refresh is recorded. Any other command
        /// always overwrites.
        /// </summary>
        public void cmdUpdate(MODULE_TYPE modType)
        {
            if (modType != MODULE_TYPE.UpdateVUmeter || DSP_MODULE == MODULE_TYPE.NONE)
                DSP_MODULE = modType;
        }

        /// <summary>
        /// Applies the current theme to the window before subscribing to theme changes. Its handler
        /// only records a command, so the actual restyling happens on a later tick. The fade runs
        /// from 0 to 1 over 0.3 seconds.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateCtrVU.Start();
            ProcBar.INCtab();
            UpdateDevice();
            ProcBar.INCtab();

            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            ThemeControl.evnThemeChangeX += ThemeChange;

            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.Duration = TimeSpan.FromSeconds(0.3);
            BeginAnimation(UIElement.OpacityProperty, da);

        }

        /// <summary>
        /// Assigns DSP_MODULE directly instead of going through cmdUpdate, so a theme change
        /// replaces any pending command. The tick then reads ThemeControl.CurrentTheme itself.
        /// </summary>
        private void ThemeChange(ResourceDictionary theme)
        {
            DSP_MODULE = MODULE_TYPE.ThemeChanged;
        }

        /// <summary>
        /// Unsubscribing removes this window from the static theme event, so the event no longer
        /// calls into a closed window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            UpdateCtrVU.Stop();
            ThemeControl.evnThemeChangeX -= ThemeChange;
        }


        /// <summary>
        /// A scene change takes priority: every channel is reloaded and the tick returns, so any
        /// pending command waits for the next tick.
        /// </summary>
        private void updateVU_Tick(object? sender, EventArgs e)
        {
            if (DSPdata.arrDevice[moddata.DeviceID].SceneLoaded != CurrentScene)
            {
                CurrentScene = DSPdata.arrDevice[moddata.DeviceID].SceneLoaded;
                UpdateFrm();
                return;
            }

            if (DSP_MODULE != MODULE_TYPE.NONE)
            {
                UpdateModule();
            }
        }

        /// <summary>
        /// Whatever the case, including unlisted values, the pending command is reset to NONE
        /// afterwards, so each recorded command runs once. The CloseDSPwindow case triggers
        /// Window_Closed, which stops the timer.
        /// </summary>
        private void UpdateModule()
        {
            MODULE_TYPE currentModule = DSP_MODULE;

            switch (currentModule)
            {
                case MODULE_TYPE.CloseDSPwindow:
                    Close();
                    break;
                case MODULE_TYPE.UpdateActiveParamater:
                    UpdateFrm();
                    break;
                case MODULE_TYPE.UpdateVUmeter:
                    // Both loops are bounded by the model's port counts, which are the same values
                    // CreateChannel used to size the arrays.
                    for (int x = 0; x < ModelData.Input_port; x++)
                    {
                        haInput[x].UpdateData(currentModule);
                    }
                    for (int y = 0; y < ModelData.Output_port; y++)
                    {
                        gainOutput[y].UpdateData(currentModule);
                    }
                    break;
                case MODULE_TYPE.ActivateWindow:
                    Activate();
                    break;
                // Inputs are restyled through UpdateData with MODULE_TYPE.THEME, while outputs use
                // their own ThemeChange method.
                case MODULE_TYPE.ThemeChanged:
                    Resources.Clear();
                    Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
                    for (int x = 0; x < ModelData.Input_port; x++)
                    {
                        haInput[x].UpdateData(MODULE_TYPE.THEME);
                    }
                    for (int y = 0; y < ModelData.Output_port; y++)
                    {
                        gainOutput[y].ThemeChange();
                    }
                    break;
            }
            DSP_MODULE = MODULE_TYPE.NONE;

        }

        byte CurrentScene;
        HActrl[] haInput;
        GainSliderHor[] gainOutput;
        
        /// <summary>
        /// Array.Resize on a null array creates a new one. Each channel gets its own header built
        /// from moddata with its index and side. Example: 4 inputs and 2 outputs give arrays of
        /// length 4 and 2, and six progress steps.
        /// </summary>
        private void CreateChannel()
        {
            stkInput.Children.Clear();
            stkOutput.Children.Clear();

            Array.Resize(ref haInput, (int)ModelData.Input_port);
            Array.Resize(ref gainOutput, (int)ModelData.Output_port);

            for (int x = 0; x < ModelData.Input_port; x++)
            {
                haInput[x] = new HActrl(new tag_module_header(moddata, x, IOside.Input));
                haInput[x].Phase = false;
                haInput[x].incButton = true;
                stkInput.Children.Add(haInput[x]);
                ProcBar.INCtab();
            }
            for (int x = 0; x < ModelData.Output_port; x++)
            {
                gainOutput[x] = new GainSliderHor(new tag_module_header(moddata, x, IOside.Output));
                gainOutput[x].ChannelLabel = true;
                gainOutput[x].MuteButton = true;
                gainOutput[x].SendDirectData = true;
                stkOutput.Children.Add(gainOutput[x]);
                ProcBar.INCtab();
            }
        }


        /// <summary>
        /// StartingUP is false only until the first call finishes, whichever path triggers it. That
        /// call steps the progress bar once per channel and then calls ProcBar.Finish; later
        /// refreshes skip all progress updates.
        /// </summary>
        private void UpdateFrm()
        {
            for (int idx = 0; idx < ModelData.Input_port; idx++)
            {
                haInput[idx].UpdateData();
                if (!StartingUP) ProcBar.INCtab();
            }
            for (int idx = 0; idx < ModelData.Output_port; idx++)
            {
                gainOutput[idx].UpdateData();
                if (!StartingUP) ProcBar.INCtab();
            }
            if (!StartingUP)
            {
                StartingUP = true;
                ProcBar.Finish();
            }
        }

        /// <summary>
        /// Announces both names so header bindings refresh; bModelName and bDeviceName are plain
        /// properties.
        /// </summary>
        private void UpdateDevice()
        {
            bModelName = ModelData.ModelName;
            OnPropertyChanged("bModelName");
            bDeviceName = DSPdata.GetDeviceName(moddata);
            OnPropertyChanged("bDeviceName");
        }

        public String bModelName { get; set; }
        public String bDeviceName { get; set; }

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
            // DragMove is only valid while the left button is down, so the check keeps it from
            // throwing on other buttons.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
        public bool bEditName { get; set; }



        /// <summary>
        /// Example: while editing, a double-click first delivers ClickCount 1, which commits and
        /// closes the editor. The ClickCount 2 event that follows reopens the editor with the
        /// just-saved name.
        /// </summary>
        private void DeviceName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                txtEditName.Text = bDeviceName;
                bEditName = true;
                OnPropertyChanged("bEditName");
                return;
            }
            if (e.ClickCount == 1 && bEditName)
            {
                bDeviceName = txtEditName.Text;
                OnPropertyChanged("bDeviceName");
                bEditName = false;
                OnPropertyChanged("bEditName");

                DSPcore.lib.ManageDSP.SET_DEVICE_NAME(moddata, bDeviceName);
            }
        }

        /// <summary>
        /// Only Enter commits; other keys reach the text box normally.
        /// </summary>
        private void txtEditName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                bDeviceName = txtEditName.Text;
                OnPropertyChanged("bDeviceName");
                bEditName = false;
                OnPropertyChanged("bEditName");
                DSPcore.lib.ManageDSP.SET_DEVICE_NAME(moddata, bDeviceName);
            }
        }

        /// <summary>
        /// Leaving the box commits like Enter. After Enter or a click the editor is already closed,
        /// so the name is not sent twice.
        /// </summary>
        private void txtEditName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (bEditName)
            {
                bDeviceName = txtEditName.Text;
                OnPropertyChanged("bDeviceName");
                bEditName = false;
                OnPropertyChanged("bEditName");
                DSPcore.lib.ManageDSP.SET_DEVICE_NAME(moddata, bDeviceName);
            }
        }
    }
}
