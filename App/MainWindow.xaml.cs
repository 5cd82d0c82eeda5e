/*
 * Keeps one card, one list row and one meter per device in the core's device table, and refreshes
 * them from a dispatcher timer that runs at the VU rate. On load it restores the Dnet block
 * positions from a JSON file under AppData, starts the PC link and the device and Dnet searches,
 * fills the group list and starts the timer. Each tick first adds views for any newly counted
 * devices, rebuilds a card whose model key changed, feeds every meter and, on every tenth tick,
 * refreshes names, lists and Dnet block data. Editors opened from cards, rows and groups are
 * tracked so the timer can feed the interface editors' meters and closing can tell each editor to
 * shut. Their tool commands come back through Tools, which sends file dialogs, copy and paste, and
 * scene requests to ManageDSP and ConnDSP.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DSP.Controls.Device;
using DSP.Controls.DSPmodule;
using DSP.Controls.Themes;
using DSP.Controls.WindowsUI;
using DSPcore.lib;
using Microsoft.Win32;
using static DSPcore.lib.kStruct;

namespace DSP.App
{
    /// <summary>
    /// The main window: a card, a list row and a meter per device found, the groups, the PCs and
    /// the Dnet map. It opens the editors and acts on their tool commands through the core.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Views

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handler can touch the controls
        /// directly; its interval is set in Window_Loaded.
        /// </summary>
        private DispatcherTimer tmrUpdate = new DispatcherTimer();
        /// <summary>
        /// Count of ticks since start; tmrUpdate_Tick uses its value modulo 10 to pick the
        /// full-refresh ticks.
        /// </summary>
        private int tick;
        /// <summary>
        /// cards, rows, meters and cardModel are parallel: entry i of each belongs to device i, and
        /// AddDevices appends to all of them together so their counts stay equal.
        /// </summary>
        private List<DSPmodule> cards = new List<DSPmodule>();
        private List<DeviceColumn> rows = new List<DeviceColumn>();
        private List<DeviceMeter> meters = new List<DeviceMeter>();
        private List<pcColumn> pcRows = new List<pcColumn>();
        /// <summary>
        /// Non-modal editors still open; ShowEditor adds each one and its Closed handler removes
        /// it.
        /// </summary>
        private List<Window> editors = new List<Window>();

        /// <summary>
        /// Where the Dnet map's block positions are kept between runs.
        /// </summary>
        private static readonly string dnetPosFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DSPcontrol", "dnetpos.json");

        /// <summary>
        /// Model and submodel each card was last built for; a change rebuilds it.
        /// </summary>
        private List<int> cardModel = new List<int>();

        public MainWindow()
        {
            InitializeComponent();
            // Runs before the window is loaded, so cboLang_SelectionChanged returns at its
            // IsLoaded check and the theme is not applied a second time.
            cboLang.SelectedIndex = (int)pgmConfig.Lang;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the file, Dnet.DevicePos keeps whatever value it already has.
            if (File.Exists(dnetPosFile))
            {
                Dnet.DevicePos = BaseRawLib.FromJson<List<Dnet.tag_DnetPos>>(File.ReadAllText(dnetPosFile));
            }
            ConnPC.Start();
            // ConnDSP.Search calls ConnDSP.Start itself, which opens the link and starts the level
            // and status poll before the search packet goes out.
            ConnDSP.Search();
            Dnet.Search();
            UpdateGroupList();
            tmrUpdate.Tick += tmrUpdate_Tick;
            // Uses the same pgmConfig.VUrate as the period of ConnDSP's poll timer, so the meters
            // redraw about once per poll.
            tmrUpdate.Interval = TimeSpan.FromMilliseconds(pgmConfig.VUrate);
            tmrUpdate.Start();
        }

        /// <summary>
        /// Every tick feeds the meters; every tenth also refreshes names, states and the lists.
        /// </summary>
        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            // Runs before the loop so that cards, rows, meters and cardModel already cover every
            // counted device when they are indexed below.
            AddDevices();
            // Post-increment, so the first tick (tick 0) is full, then ticks 10, 20 and so on.
            bool full = tick++ % 10 == 0;
            for (int i = 0; i < cards.Count; i++)
            {
                // The key changes when a search answer sets a known MAC to another model or
                // submodel; the card is rebuilt for it and the new key is stored so the rebuild
                // happens once.
                if (cardModel[i] != ModelKey(i))
                {
                    cardModel[i] = ModelKey(i);
                    cards[i].UpdateDevice(i);
                }
                cards[i].UpdateVU(i);
                meters[i].UpdateVU();
                if (full)
                {
                    cards[i].UpdateData();
                    rows[i].UpdateData();
                    meters[i].UpdateData();
                }
            }
            // Only audio interface editors take their meter updates from this timer.
            foreach (Window w in editors)
            {
                if (w is frmAudioInterface ai)
                {
                    ai.cmdUpdate(MODULE_TYPE.UpdateVUmeter);
                }
            }
            ctrDnet.UpdateVU();
            UpdateProgress();
            if (full)
            {
                ctrDnet.UpdateBlockData();
                UpdatePCList();
            }
        }

        /// <summary>
        /// The job that runs (kStruct.ProcBar): its header, content and value, hidden once it
        /// finishes.
        /// </summary>
        private void UpdateProgress()
        {
            // The panel shows while a job has a value above zero or a header; it collapses only
            // when both are clear.
            pnlProgress.Visibility = ProcBar.Value > 0 || ProcBar.Header != "" ? Visibility.Visible : Visibility.Collapsed;
            txtProgress.Text = ProcBar.Header + "  " + ProcBar.Content;
            prgProgress.Value = ProcBar.Value;
        }

        /// <summary>
        /// A card, a list row and a meter for each device found since the last tick.
        /// </summary>
        private void AddDevices()
        {
            // Starts at cards.Count, so only entries counted since the last call get views.
            // ConnDSP.AddDevice raises DeviceCount last, so every entry read here is complete.
            for (int i = cards.Count; i < DSPdata.DeviceCount; i++)
            {
                DSPmodule card = new DSPmodule(i);
                card.evnDeviceEdit += OpenEditor;
                card.evnDeviceSetting += DeviceSetting;
                card.evnTools += Tools;
                card.evnGroupChange += GroupChange;
                card.evnUpdate += UpdateFirmware;
                card.evnUpdateList += UpdateFirmwareList;
                card.evnEQHSaveFile += SaveEQHFile;
                card.evnEQHLoadFile += LoadEQHFile;
                // The card is built before its key is stored, so cardModel matches the model the
                // card was built for.
                card.UpdateDevice(i);
                cards.Add(card);
                cardModel.Add(ModelKey(i));
                stkDevice.Children.Add(card);

                DeviceColumn row = new DeviceColumn();
                // Row numbers shown start at 1: device 0 is row 1.
                row.RowIND(i + 1);
                row.evnEDIT += OpenEditor;
                row.evnSetting += ShowSetting;
                row.UpdateData(i);
                rows.Add(row);
                stkList.Children.Add(row);

                DeviceMeter meter = new DeviceMeter();
                meter.modData = new tag_module_header(i);
                meter.UpdateData();
                meters.Add(meter);
                stkList.Children.Add(meter);
            }
            // True from the first card on.
            ConnDSP.CreateDeviceModule = cards.Count > 0;
        }

        private static int ModelKey(int DeviceID)
        {
            // Example: model ID 5 with submodel 2 gives 5 * 256 + 2 = 1282. Keys stay distinct
            // while the submodel is below 256.
            return DSPdata.arrDevice[DeviceID].ModelData.ID * 256 + DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
        }

        private void UpdatePCList()
        {
            // PC rows are only ever added, never removed. Every row is then refreshed with its
            // index and its 1-based number.
            for (int i = pcRows.Count; i < ConnPC.PCdata.Length; i++)
            {
                pcRows.Add(new pcColumn());
                stkPC.Children.Add(pcRows[i]);
            }
            for (int i = 0; i < pcRows.Count; i++)
            {
                pcRows[i].UpdateData(i, i + 1);
            }
        }

        #endregion

        #region Editors

        /// <summary>
        /// Opens a device's editor by its model: DSTACK amplifiers, interfaces (MIXER) and the
        /// DSP processors each have their own.
        /// </summary>
        private void OpenEditor(int DeviceID)
        {
            Window frm;
            // Any device type other than DSTACK and MIXER opens the frmPicoRACK editor.
            switch (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE)
            {
                case Device_TYPE.DSTACK:
                    frmNorneRo norneRo = new frmNorneRo(DeviceID);
                    // Of the three editor kinds built here, the interface editor is the only one
                    // with no tool handler wired.
                    norneRo.evnTools += Tools;
                    frm = norneRo;
                    break;
                case Device_TYPE.MIXER:
                    frm = new frmAudioInterface(new tag_module_header(DeviceID));
                    break;
                default:
                    frm = OpenPicoRACK(new tag_module_header(DeviceID));
                    break;
            }
            ShowEditor(frm);
        }

        private frmPicoRACK OpenPicoRACK(tag_module_header hdr)
        {
            frmPicoRACK frm = new frmPicoRACK(hdr);
            frm.evnTools += Tools;
            frm.evnSaveFile += SaveChannelFile;
            frm.evnLoadFile += LoadChannelFile;
            return frm;
        }

        private void ShowEditor(Window frm)
        {
            editors.Add(frm);
            // Removing the closed editor keeps the timer and Window_Closing from sending commands
            // to a window that has gone.
            frm.Closed += (s, e) => editors.Remove(frm);
            frm.Show();
        }

        /// <summary>
        /// The group's editor works on a known member for its scene and on the group store.
        /// </summary>
        private void OpenGroupEditor(int GroupID)
        {
            // The header carries only the group number; an empty list means no member can serve
            // the editor, and a message is shown instead.
            List<int> members = ManageDSP.Targets(new tag_module_header(0, 0, GroupID));
            if (members.Count == 0)
            {
                frmMessageBox msg = new frmMessageBox();
                msg.showMessage("Group", "No member of this group is online.");
                msg.ShowDialog();
                return;
            }
            // The editor gets the first member as its device and keeps the group number in the
            // same header.
            ShowEditor(OpenPicoRACK(new tag_module_header(members[0], 0, GroupID)));
        }

        private void DeviceSetting(tag_module_header hdr)
        {
            OpenEditor(hdr.DeviceID);
        }

        /// <summary>
        /// The settings window of a list row, wired as a card wires its own.
        /// </summary>
        private void ShowSetting(int DeviceID)
        {
            // Blocks the UI thread for up to a second until the details arrive. The scene request
            // that follows does not wait.
            ConnDSP.GetDetail(DeviceID, true);
            ConnDSP.LoadScene(DeviceID);
            frmDeviceSetting frm = new frmDeviceSetting(DeviceID);
            // The group choice is stored against the device's MAC. The group list and the cards
            // are then redrawn.
            frm.evnGroupEdit += (dev, group, trans) =>
            {
                ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[dev].devMACstring, group, trans);
                GroupChange(dev, group);
            };
            frm.evnUpdate += UpdateFirmware;
            frm.evnUpdateList += UpdateFirmwareList;
            frm.evnShowPanelEQ += DeviceSetting;
            frm.ShowDialog();
        }

        private void GroupChange(int DeviceID, int SelGroup)
        {
            UpdateGroupList();
        }

        private void UpdateFirmware(string ip, string firmwarepath, int dspID)
        {
            // Run off the UI thread because SendFirmware sleeps 5 ms per 4096-byte block; a
            // 10000-byte file, for example, goes out as 3 blocks.
            Task.Run(() => ConnDSP.SendFirmware(dspID, firmwarepath));
        }

        /// <summary>
        /// The program's own firmware of a model: Firmware/&lt;model ID&gt;.bin beside the program.
        /// </summary>
        private void UpdateFirmwareList(int DeviceID, int ListIDX, int FwID)
        {
            // Example: FwID 12 looks for Firmware/12.bin under the program's base directory.
            string path = Path.Combine(AppContext.BaseDirectory, "Firmware", FwID + ".bin");
            if (!File.Exists(path))
            {
                frmMessageBox msg = new frmMessageBox();
                msg.showMessage("Firmware", "No firmware file " + path);
                msg.ShowDialog();
                return;
            }
            UpdateFirmware(DSPdata.arrDevice[DeviceID].devIPstring, path, DeviceID);
        }

        #endregion

        #region Tools and files

        /// <summary>
        /// The editors' tool commands, acted on through the core.
        /// </summary>
        private void Tools(tag_module_header hdr, MODULE_TYPE mod, kCOMMAND cmd)
        {
            // Commands not listed here are ignored.
            switch (cmd)
            {
                case kCOMMAND.SAVE_DATA:
                    if (mod == MODULE_TYPE.FIR_LOAD)
                    {
                        SaveFile(hdr, "FIR (*.txt)|*.txt", ManageDSP.SaveFIRFile);
                    }
                    else
                    {
                        SaveChannelFile(hdr);
                    }
                    break;
                case kCOMMAND.LOAD_DATA:
                    if (mod == MODULE_TYPE.FIR_LOAD)
                    {
                        LoadFile(hdr, "FIR (*.txt)|*.txt", ManageDSP.LoadFIRFile);
                    }
                    else
                    {
                        LoadChannelFile(hdr);
                    }
                    break;
                case kCOMMAND.EQ_COPY:
                    ManageDSP.CopyPart(hdr, mod);
                    break;
                case kCOMMAND.EQ_PASTE:
                    ManageDSP.PastePart(hdr, mod);
                    break;
                case kCOMMAND.EQ_SAVE:
                    // The lambda captures mod, because SaveFile passes only the header and the
                    // path to its callback.
                    SaveFile(hdr, "EQ (*.dspeq)|*.dspeq", (h, path) => ManageDSP.SavePartFile(h, mod, path));
                    break;
                case kCOMMAND.EQ_LOAD:
                    LoadFile(hdr, "EQ (*.dspeq)|*.dspeq", (h, path) => ManageDSP.LoadPartFile(h, mod, path));
                    break;
                case kCOMMAND.REFRESH:
                    ConnDSP.GetDetail(hdr.DeviceID, false);
                    break;
                case kCOMMAND.RECALL:
                case kCOMMAND.SET:
                    // A command can name a device that has no card yet, so the index is checked
                    // against cards.Count first.
                    if (hdr.DeviceID < cards.Count)
                    {
                        cards[hdr.DeviceID].UpdateData(MODULE_TYPE.SCENE);
                    }
                    break;
                case kCOMMAND.OPEN:
                    ConnDSP.LoadScene(hdr.DeviceID);
                    break;
                case kCOMMAND.SET_SCENE:
                    UpdateGroupList();
                    break;
                case kCOMMAND.POSITION_SET:
                    // The AppData folder is created first because WriteAllText fails when the
                    // directory is missing; CreateDirectory does nothing when it already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(dnetPosFile));
                    File.WriteAllText(dnetPosFile, BaseRawLib.ToJson(Dnet.DevicePos));
                    break;
            }
        }

        private void SaveFile(tag_module_header hdr, string filter, Action<tag_module_header, string> save)
        {
            SaveFileDialog dlg = new SaveFileDialog() { Filter = filter };
            // ShowDialog returns a nullable bool; only true, meaning a file was chosen, calls the
            // action.
            if (dlg.ShowDialog() == true)
            {
                save(hdr, dlg.FileName);
            }
        }

        private void LoadFile(tag_module_header hdr, string filter, Action<tag_module_header, string> load)
        {
            OpenFileDialog dlg = new OpenFileDialog() { Filter = filter };
            if (dlg.ShowDialog() == true)
            {
                load(hdr, dlg.FileName);
            }
        }

        private void SaveChannelFile(tag_module_header hdr)
        {
            SaveFile(hdr, "Channel (*.dspch)|*.dspch", ManageDSP.SaveChannelFile);
        }

        private void LoadChannelFile(tag_module_header hdr)
        {
            LoadFile(hdr, "Channel (*.dspch)|*.dspch", ManageDSP.LoadChannelFile);
        }

        private void SaveEQHFile(tag_module_header hdr)
        {
            SaveFile(hdr, "EQ (*.dspeq)|*.dspeq", ManageDSP.SaveEQFile);
        }

        private void LoadEQHFile(tag_module_header hdr)
        {
            LoadFile(hdr, "EQ (*.dspeq)|*.dspeq", ManageDSP.LoadEQFile);
        }

        #endregion

        #region Groups

        /// <summary>
        /// A row per group: name, model, members, and buttons to edit the group or open its editor.
        /// </summary>
        private void UpdateGroupList()
        {
            // The list is rebuilt from scratch each time. Index 0 is skipped because EditGroup(0)
            // is the new-group entry; only ENABLE groups get a row.
            stkGroup.Children.Clear();
            for (int g = 1; g < ManageGroup.groupCount; g++)
            {
                if (ManageGroup.arrGroupDevice[g].Status != GROUP_STATUS.ENABLE)
                {
                    continue;
                }
                // A copy per pass, because the loop variable g is shared by all passes and the
                // click lambdas would otherwise all see its final value.
                int id = g;
                StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
                row.Children.Add(new TextBlock()
                {
                    Text = ManageGroup.arrGroupDevice[g].Name + "  " + ManageGroup.arrGroupDevice[g].ModelData.ModelName +
                        "  (" + ManageGroup.arrGroupDevice[g].MemberCount + ")",
                    Foreground = Brushes.White,
                    Width = 300,
                    VerticalAlignment = VerticalAlignment.Center
                });
                Button edit = new Button() { Content = "EDIT", Width = 60, Margin = new Thickness(2) };
                edit.Click += (s, e) => EditGroup(id);
                Button open = new Button() { Content = "OPEN", Width = 60, Margin = new Thickness(2) };
                open.Click += (s, e) => OpenGroupEditor(id);
                row.Children.Add(edit);
                row.Children.Add(open);
                stkGroup.Children.Add(row);
            }
            // The cards also redraw their own group display after the list changes.
            foreach (DSPmodule card in cards)
            {
                card.UpdateGroup();
            }
        }

        private void EditGroup(int GroupID)
        {
            frmGroupManage frm = new frmGroupManage();
            frm.groupID = GroupID;
            frm.TAGgroup = ManageGroup.arrGroupDevice[GroupID];
            // A deletion redraws the list while the dialog is still open; the call after
            // ShowDialog then shows any other edits.
            frm.evnDelete += (s, g) => UpdateGroupList();
            frm.ShowDialog();
            UpdateGroupList();
        }

        private void cmdHeader_evnAddNewGroup()
        {
            EditGroup(0);
        }

        private void cmdHeader_evnSaveGroupFile()
        {
            SaveFileDialog dlg = new SaveFileDialog() { Filter = "Group (*.dspgroup)|*.dspgroup" };
            if (dlg.ShowDialog() == true)
            {
                ManageGroup.SaveGroupFile(dlg.FileName);
            }
        }

        private void cmdHeader_evnLoadGroupFile()
        {
            OpenFileDialog dlg = new OpenFileDialog() { Filter = "Group (*.dspgroup)|*.dspgroup" };
            if (dlg.ShowDialog() == true)
            {
                ManageGroup.LoadGroupFile(dlg.FileName);
                UpdateGroupList();
            }
        }

        #endregion

        #region Window

        /// <summary>
        /// The program's language: the theme's strings change, and SetLanguage tells every open
        /// editor through evnThemeChangeX.
        /// </summary>
        private void cboLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the change made in the constructor and a selection of the language already in
            // use.
            if (!IsLoaded || (int)pgmConfig.Lang == cboLang.SelectedIndex)
            {
                return;
            }
            ThemeControl.SetLanguage((Language)cboLang.SelectedIndex);
            // Clearing removes every merged dictionary, the old theme included, before the new
            // theme is added.
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }

        private void cmdHeader_evnSearchDevice()
        {
            ConnDSP.Search();
            Dnet.Search();
        }

        /// <summary>
        /// The editors are told to close, then the links stop.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer stops first so no tick reaches the views or editors during shutdown.
            tmrUpdate.Stop();
            // The loop walks a copy, because an editor that closes runs its Closed handler, which
            // removes it from editors during the loop.
            foreach (Window w in editors.ToArray())
            {
                if (w is frmPicoRACK pico)
                {
                    pico.cmdUpdate(MODULE_TYPE.EXIT);
                }
                else if (w is frmNorneRo norneRo)
                {
                    norneRo.cmdUpdate(MODULE_TYPE.CLOSE);
                }
                else if (w is frmAudioInterface ai)
                {
                    ai.cmdUpdate(MODULE_TYPE.CloseDSPwindow);
                }
            }
            ctrDnet.formEnable = false;
            // Returns only after any running poll has ended, so the device tables are no longer
            // polled.
            ConnDSP.Stop();
            ConnPC.Stop();
            Dnet.Stop();
        }

        private void cmdHeader_evnExit()
        {
            Close();
        }

        private void cmdHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void cmdHeader_evnMaximize()
        {
            // Toggles between maximized and normal.
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        #endregion
    }
}
