using DSPcore.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// The presets stored in a device: the current one, the list of stored names, recall of a
    /// stored preset and save of the scene under a number and name. The list is read again
    /// whenever the device's details come in (Response.RESdetail rises).
    /// </summary>
    public partial class frmPresetManger : Window
    {
        public delegate void PresetLoad();

        /// <summary>
        /// Raised once the device's preset list has been read again after a save.
        /// </summary>
        public event PresetLoad evnPresetLoaded;

        /// <summary>
        /// Raised just before a recall is sent, so the owner can note the scene counter and wait
        /// for the recalled scene.
        /// </summary>
        public event PresetLoad evnPresetRES;
        public event ToolsCommand evnTools;

        private tag_module_header moddata;
        private int tmpDetail;
        private bool SaveWait;
        private DispatcherTimer UpdateTimer = new DispatcherTimer();

        public frmPresetManger(tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
            UpdateTimer.Interval = TimeSpan.FromMilliseconds(pgmConfig.VUrate);
            UpdateTimer.Tick += UpdateTimer_Tick;
            UpdateTimer.Start();
        }

        /// <summary>
        /// Shows the presets of hdr.DeviceID: Preset_name[0] is the current one as "NN" and its
        /// name, [1..] the stored names of presets 1.. . The selected row is kept.
        /// </summary>
        public void UpdateData(tag_module_header hdr)
        {
            moddata = hdr;
            tmpDetail = DSPdata.DeviceAr[hdr.DeviceID].Response.RESdetail;
            txtTitle.Text = "Preset  " + DSPdata.arrDevice[hdr.DeviceID].devName;

            DSPdata.tag_name[] names = DSPdata.arrDetail[hdr.DeviceID].Preset_name;
            if (names.Length > 0 && names[0].Name_String.Length >= 2)
            {
                txtCurrent.Text = names[0].Name_String.Remove(2) + " : " + names[0].Name_String.Remove(0, 2);
            }
            int sel = lstPreset.SelectedIndex;
            lstPreset.Items.Clear();
            for (int i = 1; i < names.Length; i++)
            {
                lstPreset.Items.Add(i.ToString("00") + " : " + names[i].Name_String);
            }
            lstPreset.SelectedIndex = sel < lstPreset.Items.Count ? sel : -1;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (DSPdata.DeviceAr[moddata.DeviceID].Response.RESdetail == tmpDetail)
            {
                return;
            }
            UpdateData(moddata);
            if (SaveWait)
            {
                SaveWait = false;
                if (evnPresetLoaded != null)
                    evnPresetLoaded();
            }
        }

        private void lstPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int number = lstPreset.SelectedIndex + 1;
            cmdRecall.IsEnabled = number > 0;
            cmdSave.IsEnabled = number > 0;
            if (number > 0)
            {
                txtName.Text = DSPdata.arrDetail[moddata.DeviceID].Preset_name[number].Name_String;
            }
        }

        /// <summary>
        /// The owner notes the scene counter (evnPresetRES and the bank RECALL) before the recall
        /// goes out; its wait redraws the editor and closes the progress bar.
        /// </summary>
        private void cmdRecall_Click(object sender, RoutedEventArgs e)
        {
            int number = lstPreset.SelectedIndex + 1;
            kStruct.ProcBar.Header = "Preset";
            kStruct.ProcBar.Content = "Recall preset " + number.ToString("00") + " ...";
            if (evnPresetRES != null)
                evnPresetRES();
            if (evnTools != null)
                evnTools(moddata, MODULE_TYPE.BANK, kCOMMAND.RECALL);
            ManageDSP.PRESET_RECALL(moddata.DeviceID, number);
        }

        /// <summary>
        /// The bank SET tells the owner the save is sent, which closes its progress bar.
        /// </summary>
        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            int number = lstPreset.SelectedIndex + 1;
            kStruct.ProcBar.Header = "Preset";
            kStruct.ProcBar.Content = "Save preset " + number.ToString("00") + " ...";
            SaveWait = true;
            ManageDSP.PRESET_SAVE(moddata.DeviceID, number, txtName.Text);
            if (evnTools != null)
                evnTools(moddata, MODULE_TYPE.BANK, kCOMMAND.SET);
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            UpdateTimer.Stop();
        }

        private void frmHeader_evnExit()
        {
            Close();
        }

        private void frmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
    }
}
