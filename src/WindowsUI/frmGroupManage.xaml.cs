/*
 * Creates a new group or edits an existing one. The caller sets groupID and TAGgroup before
 * showing the window, and groupID 0 means a new group. The constructor lists the selectable
 * models. Window_Loaded fills the fields from TAGgroup, selects the group's model, locks the model
 * once members exist and draws one row per member from arrGroupDevice. Save either calls
 * AddNewGroup or updates GroupAr[groupID]. Delete removes the group and raises evnDelete. Each
 * member row's DEL button removes that member by MAC and redraws the rows. The change handlers
 * enable Save.
 */
using DSPcore.lib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static DSPcore.lib.kStruct;
using static DSPcore.lib.ManageDSP;
using static DSPcore.lib.ManageGroup;
using static DSPcore.lib.sLinkSocket;
using static DSPcore.lib.sLinkSocket.SnapUdpFunc;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// frmGroupManage.xaml 的互動邏輯
    /// </summary>
    public partial class frmGroupManage : Window
    {
        public int frmType;
        /// <summary>
        /// 0 selects create mode. Any other value indexes GroupAr and arrGroupDevice for the group
        /// being edited.
        /// </summary>
        public int groupID;
        /// <summary>
        /// Supplies the initial name, detail and model, and is the name that
        /// TxtGroupName_TextChanged compares against.
        /// </summary>
        public tag_Group TAGgroup;

        /// <summary>
        /// Raised after DeleteGroup has run, with this window and the deleted group's ID.
        /// </summary>
        public event evnDelGroup? evnDelete;
        public delegate void evnDelGroup(object Sender, int groupID);

        public frmGroupManage()
        {
            InitializeComponent();
            cboModel.Items.Clear();
            // Lists models with nonzero ModelStatus. In DSP_Control with an OEMid, only the model
            // whose ID equals it; without one, only models with group_device > 0. Other software
            // types list every active model by ModelName. DataContext holds the model ID,
            // which Save passes on as the model.
            for (int i = 0; i < kStruct.DeviceModelLIB.Length; i++)
            {
                Device_Model model = DSPdata.GETmodelData(i);
                if (model.ModelStatus != 0)
                {
                    if (kStruct.SWtype == SoftwareType.DSP_Control)
                    {
                        if (kStruct.OEMid > 0)
                        {
                            // OEMid is cast to ushort before it is compared with the model ID.
                            if (model.ID == (ushort)kStruct.OEMid)
                            {
                                var comboBoxItem = new ComboBoxItem()
                                {
                                    Content = model.ProductName,
                                    DataContext = (int)model.ID,
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    HorizontalContentAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    VerticalContentAlignment = VerticalAlignment.Top
                                };
                                cboModel.Items.Add(comboBoxItem);
                            }
                        }
                        else
                        {
                            if (model.group_device > 0)
                            {
                                var comboBoxItem = new ComboBoxItem()
                                {
                                    Content = model.ProductName,
                                    DataContext = (int)model.ID,
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    HorizontalContentAlignment = HorizontalAlignment.Left,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    VerticalContentAlignment = VerticalAlignment.Top
                                };
                                cboModel.Items.Add(comboBoxItem);
                            }
                        }
                    }
                    else
                    {
                        var comboBoxItem = new ComboBoxItem()
                        {
                            Content = model.ModelName,
                            DataContext = (int)model.ID,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            VerticalContentAlignment = VerticalAlignment.Top
                        };
                        cboModel.Items.Add(comboBoxItem);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt by DrawGroupMember. Index x in each array is the row for MemberData[x].
        /// </summary>
        private StackPanel[] memberStack = new StackPanel[0];
        private Button[] memberDel = new Button[0];
        private TextBlock[] memberName = new TextBlock[0];
        private TextBlock[] memberID = new TextBlock[0];

        private void CmdSave_Click(object sender, RoutedEventArgs e)
        {
            // A model item must be selected; its DataContext holds the model ID.
            var comboBoxItem = cboModel.SelectedItem as ComboBoxItem;
            int mod = (int)comboBoxItem.DataContext;

            // Create mode passes the name, detail, type text and model ID to AddNewGroup. Edit
            // mode updates only the name, detail and model, so txtGroupType is used only when
            // creating.
            if (groupID == 0)
            {
                // A blank name becomes "New Group" before the group is created.
                if (txtGroupName.Text == "") txtGroupName.Text = "New Group";
                AddNewGroup(txtGroupName.Text, txtGroupDetail.Text, txtGroupType.Text, mod);
                this.Close();
            }
            else
            {
                GroupAr[groupID].SetGroupName(txtGroupName.Text);
                GroupAr[groupID].SetGroupDetail(txtGroupDetail.Text);
                GroupAr[groupID].SetGroupModel(mod);
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtTitle.Text = Title;
            // Save starts disabled; the change handlers further down enable it.
            cmdSave.IsEnabled = false;
            if (groupID != 0)
            {
                cmdDel.Visibility = Visibility.Visible;
                txtGroupName.Text = TAGgroup.Name;
                txtGroupName.Tag = TAGgroup.Name;
                txtGroupDetail.Text = TAGgroup.Detail;
                txtGroupType.Text = TAGgroup.ModelData.ModelName;
                // Selects each item in turn until its model ID matches the group's. With items for
                // IDs 5, 9 and 12 and group model 9, it stops at index 1. If nothing matches, the
                // last item stays selected.
                for (int i = 0; i < cboModel.Items.Count; i++)
                {
                    cboModel.SelectedIndex = i;
                    var comboBoxItem = cboModel.SelectedItem as ComboBoxItem;
                    int mod = (int)comboBoxItem.DataContext;
                    if (mod == TAGgroup.ModelData.ID)
                        break;
                }
                // Once the group has one or more members, its model can no longer be changed here.
                if (TAGgroup.MemberCount >= 1) cboModel.IsEnabled = false;
                
                DrawGroupMember();
            }
            else
            {
                // Create mode hides Delete and the member list, enables Save at once and
                // preselects the first model.
                cmdDel.Visibility = Visibility.Hidden;
                borMember.Visibility = Visibility.Collapsed;
                cmdSave.IsEnabled = true;
                cboModel.SelectedIndex = 0;
            }
            txtGroupName.Focus();
        }

        /// <summary>
        /// The member count and MACs come from arrGroupDevice[groupID], not from TAGgroup. The rows
        /// are cleared and rebuilt from scratch each time.
        /// </summary>
        private void DrawGroupMember()
        {
            int m = arrGroupDevice[groupID].MemberCount;
            memberStack = new StackPanel[m];
            memberDel = new Button[m];
            memberName = new TextBlock[m];
            memberID = new TextBlock[m];
            stkMember.Children.Clear();
            for (int x = 0; x < m; x++)
            {
                string MAC = arrGroupDevice[groupID].MemberData[x].MACstring;
                // Returns the device index for the MAC. A negative value means no known device has
                // that MAC.
                int sID = DSPdata.SearchIDFromMAC(MAC);
                memberID[x] = new TextBlock();
                // A found member shows its device index plus one; a missing one shows its position
                // plus one. The member at position 2 found as device 4 shows "5#"; if not found,
                // it shows "3#".
                if (sID < 0)
                {
                    memberID[x].Text = (x + 1).ToString() + "#";
                }
                else
                {
                    memberID[x].Text = (sID + 1).ToString() + "#";
                }
                memberID[x].VerticalAlignment = VerticalAlignment.Center;
                memberID[x].Width = 30;
                memberID[x].FontWeight = FontWeights.Bold;
                memberID[x].Foreground = Brushes.White;
                memberName[x] = new TextBlock();
                memberName[x].ToolTip = MAC;
                if (sID < 0)
                {
                    // A member with no matching device is listed by its MAC.
                    memberName[x].Text = MAC;
                }
                else
                {
                    memberName[x].Text = DSPdata.arrDevice[sID].devName;
                }
                memberName[x].Width = 120;
                memberName[x].Foreground = Brushes.White;
                memberDel[x] = new Button();
                memberDel[x].Content = "DEL";
                // The DEL handler reads the MAC back from the ToolTip and the device index from
                // Uid.
                memberDel[x].ToolTip = MAC;
                memberDel[x].Uid = sID.ToString();
                memberDel[x].Click += DelMember;
                memberDel[x].Width = 45;
                memberDel[x].Height = 20;
                memberDel[x].Tag = "mute";
                memberDel[x].Style = Themes.ThemeControl.CurrentTheme["CL5Button"] as Style;

                memberStack[x] = new StackPanel();
                memberStack[x].Margin = new Thickness(2);
                memberStack[x].Orientation = Orientation.Horizontal;
                memberStack[x].Children.Add(memberID[x]);
                memberStack[x].Children.Add(memberName[x]);
                memberStack[x].Children.Add(memberDel[x]);
                stkMember.Children.Add(memberStack[x]);
            }
        }

        private void DelMember(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            string ID = button.ToolTip.ToString();
            int s_ID = int.Parse(button.Uid.ToString());
            // Device indexes above 0xff return with no change. A member not found (-1) passes this
            // check and is still removed by MAC.
            if (s_ID > 0xff) return;
            editDeviceGroupSelect(ID, 0, Transfer_TYPE.DeviceMACremove);
            // Redraws from arrGroupDevice, so the list reflects whatever the removal left there.
            DrawGroupMember();
        }

        private void CmdDel_Click(object sender, RoutedEventArgs e)
        {
            // The group is deleted before subscribers hear of it, so they see it already gone.
            GroupAr[groupID].DeleteGroup();
            if (evnDelete != null)
                evnDelete(this, groupID);
            this.Close();
        }

        private void CmbColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void CboModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void TxtGroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Enables Save only when the name differs from TAGgroup.Name. Typing the original name
            // back does not disable Save again.
            if (txtGroupName.Text != TAGgroup.Name) cmdSave.IsEnabled = true;
        }

        private void TxtGroupDetail_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void TxtGroupType_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmdSave.IsEnabled = true;
        }

        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void cmdHeader_evnExit()
        {
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void cmdDebug_Click(object sender, RoutedEventArgs e)
        {
            // Adds a member straight into arrGroupDevice by raising MemberCount and writing the
            // typed text as the new last member's MAC. There is no device lookup, so the row shows
            // as not found unless the text matches a known MAC.
            arrGroupDevice[groupID].MemberCount++;
            arrGroupDevice[groupID].MemberData[arrGroupDevice[groupID].MemberCount - 1].MACstring = txtDebugIP.Text;
            DrawGroupMember();
        }
    }
}
