using DSPcore.lib;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// A device's detail: name, IP, MAC, model, firmware version and group. The window changes
    /// nothing itself: the group choice, the firmware updates and the panel EQ go to the owner
    /// through its events. The detail is shown again whenever a scene of the device comes in.
    /// </summary>
    public partial class frmDeviceSetting : Window
    {
        public delegate void ValueGroupEdit(int DevID, int groupID, Transfer_TYPE TransType);
        public event ValueGroupEdit evnGroupEdit;

        /// <summary>
        /// A firmware file for the device at ip; dspID is the device.
        /// </summary>
        public delegate void ValuePath(string ip, string firmwarepath, int dspID);
        public event ValuePath evnUpdate;

        /// <summary>
        /// The program's own firmware for the device's model: ListIDX is the model's index in
        /// DeviceModelLIB, FwID its model ID.
        /// </summary>
        public delegate void FwFirmwareList(int DeviceID, int ListIDX, int FwID);
        public event FwFirmwareList evnUpdateList;

        public delegate void ShowSubFrm(tag_module_header hdr);
        public event ShowSubFrm evnShowPanelEQ;

        private int DeviceID;
        private byte tmpScene;
        private bool ResUpdate;
        private Transfer_TYPE TransType;
        private DispatcherTimer UpdateTimer = new DispatcherTimer();

        public frmDeviceSetting(int DeviceID)
        {
            InitializeComponent();
            this.DeviceID = DeviceID;
            UpdateData();
            UpdateTimer.Interval = TimeSpan.FromMilliseconds(pgmConfig.VUrate);
            UpdateTimer.Tick += UpdateTimer_Tick;
            UpdateTimer.Start();
        }

        #region Show

        public void UpdateData()
        {
            DSPdata.tag_DSPdevice dev = DSPdata.arrDevice[DeviceID];
            tmpScene = dev.SceneLoaded;
            txtTitle.Text = "Setting  " + (DeviceID + 1).ToString() + "#";
            txtName.Text = dev.devName;
            txtIP.Text = dev.devIPstring;
            txtMAC.Text = dev.devMACstring;
            txtModel.Text = dev.ModelData.ProductName;
            txtFirmware.Text = DSPdata.DeviceAr[DeviceID].strFirmwareVersion;
            cmdPanelEQ.Visibility = dev.ModelData.Panel_EQ > 0 ? Visibility.Visible : Visibility.Collapsed;
            cboGroup.IsEnabled = dev.ModelData.group_device > 0;
            UpdateGroup();
        }

        /// <summary>
        /// Lists the enabled groups of the device's model, and group 0 (no group), as the device
        /// card does; each item holds its group ID in DataContext.
        /// </summary>
        private void UpdateGroup()
        {
            ResUpdate = true;
            cboGroup.Items.Clear();
            for (int g = 0; g < ManageGroup.groupCount; g++)
            {
                ManageGroup.tag_Group grp = ManageGroup.arrGroupDevice[g];
                if (grp.Status == GROUP_STATUS.ENABLE &&
                    (g == 0 || grp.ModelData.ID == DSPdata.arrDevice[DeviceID].ModelData.ID))
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = grp.Name;
                    item.DataContext = grp.ID;
                    cboGroup.Items.Add(item);
                    if (grp.ID == DSPdata.arrDevice[DeviceID].Parameter.GroupID)
                    {
                        cboGroup.SelectedItem = item;
                    }
                }
            }
            ResUpdate = false;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (DSPdata.arrDevice[DeviceID].SceneLoaded != tmpScene)
            {
                UpdateData();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Joining a group asks whose settings are kept (the device takes the group's unless the
        /// user says otherwise); leaving to group 0 keeps the device's settings.
        /// </summary>
        private void cboGroup_DropDownClosed(object sender, EventArgs e)
        {
            ComboBoxItem item = cboGroup.SelectedItem as ComboBoxItem;
            if (ResUpdate || item == null)
            {
                return;
            }
            int groupID = (int)item.DataContext;
            if (groupID == DSPdata.arrDevice[DeviceID].Parameter.GroupID)
            {
                return;
            }
            if (groupID != 0)
            {
                TransType = Transfer_TYPE.SYSTEM_BUFFER;
                frmGroupTransfer GroupTransfer = new frmGroupTransfer();
                GroupTransfer.evnTransValue += (Transfer_TYPE value) => { TransType = value; };
                GroupTransfer.ShowDialog();
            }
            else
            {
                TransType = Transfer_TYPE.DISABLE_BUFFER;
            }
            if (evnGroupEdit != null)
                evnGroupEdit(DeviceID, groupID, TransType);
            UpdateGroup();
        }

        private void cmdUpdateFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "Firmware File (*.bin)|*.bin|All Files (*.*)|*.*";
            if (openFileDlg.ShowDialog() == true)
            {
                if (evnUpdate != null)
                    evnUpdate(DSPdata.arrDevice[DeviceID].devIPstring, openFileDlg.FileName, DeviceID);
            }
        }

        private void cmdUpdateList_Click(object sender, RoutedEventArgs e)
        {
            Device_Model model = DSPdata.arrDevice[DeviceID].ModelData;
            if (evnUpdateList != null)
                evnUpdateList(DeviceID, Array.IndexOf(DeviceModelLIB, model), model.ID);
        }

        private void cmdPanelEQ_Click(object sender, RoutedEventArgs e)
        {
            if (evnShowPanelEQ != null)
                evnShowPanelEQ(new tag_module_header(DeviceID, 0, 0, IOside.PanelEQ));
        }

        #endregion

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
