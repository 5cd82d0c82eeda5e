/*
 * A WPF control that draws one networked device as a block: a header with the device name, a row
 * per TX and RX channel, and a level bar per channel, all read from the shared Dnet.DnetDevices
 * array at the stored device ID. UpdateDevice(int) binds the control to a device and rebuilds the
 * rows when channel counts change. The parameterless UpdateDevice refreshes the header and fades
 * the block by lag, UpdateVU pushes levels, and UpdateCHname refreshes row text. Row and body
 * presses are raised as evnMouseDown/evnMouseUp, while SetMouseOverCH and SetMouseUP set each
 * row's Tag to "1" or "0". Double-clicks open rename dialogs, the detail window, or send
 * subscription calls through Dnet.
 */
using DSPcore.lib;
using static DSPcore.lib.kStruct;
using DSP.Controls.WindowsUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;



namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// DnetDevice.xaml 的互動邏輯
    /// </summary>
    public partial class DnetDevice : UserControl
    {
        /// <summary>
        /// Handler shape for both mouse events: id is the device ID, side is TX, RX or none, and ch
        /// is the zero-based row index parsed from the row's Uid (0 when side is none).
        /// </summary>
        public delegate void MouseEvn(int id, IOside side, int ch);
        public event MouseEvn evnMouseDown;
        public event MouseEvn evnMouseUp;

        private bool isMouseDown = false;
        /// <summary>
        /// Only DeviceID is used here; it is the index for every Dnet.DnetDevices read in this
        /// control.
        /// </summary>
        private tag_module_header moddata;

        /// <summary>
        /// txNum and rxNum bound every row loop, so they must stay equal to the row array lengths;
        /// both are set together in UpdateDevice(int).
        /// </summary>
        public int rxNum = 0;
        public int txNum = 0;
        public int rxOffset = 0;

        /// <summary>
        /// pos is the top-left and endPos the bottom-right of the block, both set by MoveDevice.
        /// </summary>
        public Point pos = new Point(0, 0);
        public Point endPos = new Point(0, 0);

        private bool DeviceLoaded = false;
        /// <summary>
        /// Set true on binding; the parameterless UpdateDevice flips it by lag and uses it to fade
        /// only on a state change.
        /// </summary>
        public bool DeviceAlive = false;
        /// <summary>
        /// Set by dialog-opening handlers so that the next Grid_MouseDown is swallowed instead of
        /// raising evnMouseDown.
        /// </summary>
        private bool disableMouseDown = false;

        //--VU ch name
        TextBlock[] txBlock = new TextBlock[0];
        /// <summary>
        /// Arrays start empty so SetMouseUP and the update loops do nothing before the first bind.
        /// </summary>
        TextBlock[] rxBlock = new TextBlock[0];
        //--VU meter
        ProgressBar[] txBar = new ProgressBar[0];
        ProgressBar[] rxBar = new ProgressBar[0];

        /// <summary>
        /// The open detail window, or null when none is shown; ShowTT uses it to keep a single
        /// instance.
        /// </summary>
        private frmDetail det;

        //--Initial fun--//
        public DnetDevice()
        {
            this.InitializeComponent();

            // Actual sizes are zero before layout, so endPos starts at 0,0 until MoveDevice runs.
            this.endPos.X = this.ActualHeight;
            this.endPos.Y = this.ActualWidth;
        }

        public DnetDevice(int DevID)
        {
            this.InitializeComponent();
            this.DeviceLoaded = false;
            // Starts transparent; UserControl_Loaded fades it in.
            this.Opacity = 0;

            this.endPos.X = this.ActualHeight;
            this.endPos.Y = this.ActualWidth;

            moddata.DeviceID = DevID;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; the flag limits
            // the fade-in to the first time.
            if (this.DeviceLoaded) return;
            AnimationFRM(0, 1);
            this.DeviceLoaded = true;
        }

        /// <summary>
        /// Half-second opacity animation; BeginAnimation replaces any running opacity animation,
        /// and the end value stays applied after completion.
        /// </summary>
        private void AnimationFRM(double form, double to) 
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = form;
            da.To = to;
            da.Duration = TimeSpan.FromSeconds(0.5);
            da.Completed += new EventHandler(StartAnima_Completed);

            this.BeginAnimation(OpacityProperty,  da);
        }

        private void StartAnima_Completed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// 檢查 Device ID 是否合法
        /// </summary>
        /// <param name="devID"></param>
        /// <returns></returns>
        private bool DeviceDataCheck(int devID)   
        {
            // Compares against the array length only, e.g. with three devices, IDs 0 to 2 pass and
            // 3 fails.
            if (Dnet.DnetDevices.Length > devID) return true;
            else return false;
        }

        public void MoveDevice(Point p) 
        {
            MoveDevice(p.X, p.Y);
        }

        /// <summary>
        /// 移動設備
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void MoveDevice(double x, double y) 
        {
            pos.X = x;
            pos.Y = y;

            // Uses borMain's laid-out size, so a move before layout leaves endPos equal to pos.
            endPos.X = x + this.borMain.ActualWidth;
            endPos.Y = y + this.borMain.ActualHeight;

            // Placement is done through the left and top margin of the control.
            this.Margin = new Thickness(x, y, 0, 0);
        }

        /// <summary>
        /// 更新設備數據
        /// </summary>
        /// <param name="DnetID"></param>
        public void UpdateDevice(int DnetID)
        {
            // An ID at or past the array length leaves the control bound to its previous device.
            if (!DeviceDataCheck(DnetID)) return;

            this.moddata.DeviceID = DnetID;
            txtDeviceName.Text = Dnet.DnetDevices[DnetID].DeviceNameDisplay;
            txtDeviceName.ToolTip = "IP Address       " + Dnet.DnetDevices[DnetID].ipString + "\n" +
                                    "MAC Address  " + Dnet.DnetDevices[DnetID].MacString;

            rxNum = Dnet.DnetDevices[DnetID].rxChanNum;
            txNum = Dnet.DnetDevices[DnetID].txChanNum;

            // Marked alive here whatever the lag; the next parameterless UpdateDevice call
            // corrects it.
            DeviceAlive = true;

            // Rows are rebuilt only when either count differs, e.g. rebinding from a 2 TX / 4 RX
            // device to another 2/4 device keeps the rows and their handlers and only refreshes
            // text; a rebuild drops any Tag highlight.
            if (rxNum != rxBlock.Length || txNum != txBlock.Length)
            {
                txBlock = new TextBlock[txNum];
                rxBlock = new TextBlock[rxNum];

                txBar = new ProgressBar[txNum];
                rxBar = new ProgressBar[rxNum];

                stkTX.Children.Clear();
                stkRX.Children.Clear();
                stkVUtx.Children.Clear();
                stkVUrx.Children.Clear();

                for (int i = 0; i < txNum; i++)
                {
                    txBlock[i] = new TextBlock();
                    // The Uid carries the zero-based channel index as text; every row handler
                    // parses it back.
                    txBlock[i].Uid = i.ToString();
                    txBlock[i].MouseDown += new MouseButtonEventHandler(txBlock_MouseDown);
                    txBlock[i].MouseUp += new MouseButtonEventHandler(tx_MouseUp);
                    stkTX.Children.Add(txBlock[i]);        

                    txBar[i] = new ProgressBar();
                    // Bars run from the default minimum 0 to 254, so levels are shown on that
                    // scale.
                    txBar[i].Maximum = 254;
                    stkVUtx.Children.Add(txBar[i]);
                }

                for (int i = 0; i < rxNum; i++)
                {
                    rxBlock[i] = new TextBlock();
                    rxBlock[i].Uid = i.ToString();
                    rxBlock[i].MouseDown += new MouseButtonEventHandler(rxBlock_MouseDown);
                    rxBlock[i].MouseUp += new MouseButtonEventHandler(rx_MouseUp);
                    stkRX.Children.Add(rxBlock[i]);
                    
                    rxBar[i] = new ProgressBar();
                    rxBar[i].Maximum = 254;
                    stkVUrx.Children.Add(rxBar[i]);
                }
            }

            UpdateCHname();
        }

        /// <summary>
        /// Runs on a worker thread and marshals UI work with Dispatcher.Invoke; it always returns
        /// true. A WaitingCount above 10 turns the header red and fades to 0.3 opacity, e.g. 11
        /// dims and 10 does not.
        /// </summary>
        public async Task<bool> UpdateDevice()
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    txtDeviceName.Text = Dnet.DnetDevices[moddata.DeviceID].DeviceNameDisplay;
                    txtDeviceName.ToolTip = "IP Address       " + Dnet.DnetDevices[moddata.DeviceID].ipString + "\n" +
                                            "MAC Address  " + Dnet.DnetDevices[moddata.DeviceID].MacString + "\n" +
                                            "LAG   " + Dnet.DnetDevices[moddata.DeviceID].WaitingCount;
                });

                // DeviceAlive is assigned only after the Invoke returns, so the check inside sees
                // the previous state and the fade runs once per transition.
                if (Dnet.DnetDevices[moddata.DeviceID].WaitingCount > 10)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        borHeader.Background = Brushes.Red;

                        if (DeviceAlive)
                        {
                            AnimationFRM(1, 0.3);
                        }
                    });
                    DeviceAlive = false;
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // The normal header colour is restored on every call, building a new brush
                        // each time.
                        borHeader.Background = new BrushConverter().ConvertFromString("#FF000994") as SolidColorBrush;

                        if (!DeviceAlive)
                        {
                            AnimationFRM(0.3, 1);
                        }
                    });

                    DeviceAlive = true;
                }
            });
            return true;
        }

        /// <summary>
        /// Can be called from any thread since each row update goes through Dispatcher.Invoke.
        /// Invoke is synchronous, so the captured loop variable i still holds the current index
        /// when the lambda runs.
        /// </summary>
        public void UpdateCHname()
        {
            for (int i = 0; i < txNum; i++)
            {
                this.Dispatcher.Invoke(() =>
                {
                    txBlock[i].Text = Dnet.DnetDevices[moddata.DeviceID].txChanData[i].DisplayName + " ->";
                });
            }

            for (int i = 0; i < rxNum; i++)
            {
                string reciveIcon = "-> ";
                // An empty source channel means the RX row gets no arrow, e.g. "-> Mic 1" versus
                // "Mic 1".
                if (Dnet.DnetDevices[moddata.DeviceID].rxChanData[i].ReciveFromCH == "")
                    reciveIcon = "";

                // Device data is read on the calling thread; only the TextBlock write is
                // marshalled.
                string realName = Dnet.DnetDevices[moddata.DeviceID].rxChanData[i].DisplayName;

                this.Dispatcher.Invoke(() =>
                {
                    rxBlock[i].Text = reciveIcon + realName;
                });
            }
        }

        /// <summary>
        /// Two sequential tasks each run a whole loop on the UI thread, TX first and then RX. Bars
        /// are written only when the level differs; the inner Invoke is already on the dispatcher
        /// thread, so it runs inline. Always returns true.
        /// </summary>
        public async Task<bool> UpdateVU() 
        {

            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < txNum; i++)
                    {
                        if (Dnet.DnetDevices[moddata.DeviceID].txChanData[i].Level != txBar[i].Value)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                txBar[i].Value = Dnet.DnetDevices[moddata.DeviceID].txChanData[i].Level;
                            });
                        }
                    }
                });
            });
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    for (int i = 0; i < rxNum; i++)
                    {
                        if (Dnet.DnetDevices[moddata.DeviceID].rxChanData[i].Level != rxBar[i].Value)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                rxBar[i].Value = Dnet.DnetDevices[moddata.DeviceID].rxChanData[i].Level;
                            });
                        }
                    }
                });
            });
            return true;
        }

        //当鼠标上移的时候初始化相关变量
        public void SetMouseUP() {
            this.isMouseDown = false;

            for (int i = 0; i < txNum; i++)
            {
                txBlock[i].Tag = "0";
            }
            for (int i = 0; i < rxNum; i++)
            {
                rxBlock[i].Tag = "0";
            }
        }

        

        /// <summary>
        /// Last highlighted row and its side; -1 means none is recorded.
        /// </summary>
        int MouseoverCH = -1;
        IOside MouseOverSide = IOside.none;

        /// <summary>
        /// Example: with TX 2 highlighted, a call with (RX, 1) resets TX 2 to "0", tags RX 1 as "1"
        /// and records RX 1. Repeating the same side and channel clears nothing and re-tags the
        /// row. A negative ch is recorded and returns without tagging, so the next call has nothing
        /// to clear.
        /// </summary>
        public void SetMouseOverCH(IOside side, int ch) 
        {
            //先刪掉先前的mouseover效果
            if (MouseoverCH >= 0)
            {
                // When moving to a different channel or side, the previous highlight is cleared on
                // the side it was set.
                if (MouseoverCH != ch || MouseOverSide != side)
                {
                    // Bounds checks cover rows that were rebuilt with fewer channels since the
                    // highlight was recorded.
                    if (MouseOverSide == IOside.TX && MouseoverCH < txNum)
                        txBlock[MouseoverCH].Tag = "0";
                    else if (MouseOverSide == IOside.RX && MouseoverCH < rxNum)
                        rxBlock[MouseoverCH].Tag = "0";
                }
                else //若是MouseOver到相同的CH就取消之前的效果
                    if (side == IOside.none)
                    {
                        if (MouseOverSide == IOside.TX && MouseoverCH < txNum)
                            txBlock[MouseoverCH].Tag = "0";
                        else if (MouseOverSide == IOside.RX && MouseoverCH < rxNum)
                            rxBlock[MouseoverCH].Tag = "0";

                        return;
                    }
            }
            
            
            if (side == IOside.TX)
            {
                MouseoverCH = ch;
                // A negative channel stops after recording, leaving no row tagged.
                if (ch < 0) return;

                if (ch < txNum) 
                {
                    txBlock[(int)ch].Tag = "1";
                    MouseOverSide = IOside.TX;
                }
            }
            else if (side == IOside.RX) 
            {
                MouseoverCH = ch;
                if (ch < 0) return;

                if (ch < rxNum) 
                {
                    rxBlock[(int)ch].Tag = "1";
                    MouseOverSide = IOside.RX;
                }
            }
        }

        /// <summary>
        /// A click on the block body reports the device with side none and channel 0, unless a
        /// dialog handler asked to swallow this press.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {   
            if (this.disableMouseDown) 
            {
                this.disableMouseDown = false;
                return;
            }

            if (evnMouseDown != null)
                evnMouseDown(moddata.DeviceID, IOside.none, 0);
        }
            
        /// <summary>
        /// A left double-click on a TX row is ignored, so the second click does not raise the press
        /// event again; a right double-click renames the channel.
        /// </summary>
        private void txBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
                return;

            if (e.RightButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                int ch = int.Parse((sender as TextBlock).Uid);

                frmInputBox frm = new frmInputBox(Dnet.DnetDevices[moddata.DeviceID].txChanData[ch].DisplayName, "Change TX Channel Name", "Change Name to Channel " + (ch + 1).ToString());
                frm.ShowDialog();
                if (frm.ResultType)
                {
                    // The channel number sent is one-based and the text is "<zero-based
                    // index>!<name>", e.g. row 0 renamed to "Vox" sends 1 and "0!Vox". TX renames
                    // are addressed by device ID.
                    Dnet.dnet_set_tx_channel_name(moddata.DeviceID, (UInt16)(ch + 1), ch.ToString() + '!' + frm.ResultText);
                }
                return;
            }

            // A plain press tags the row as "1" and raises evnMouseDown with the TX side.
            int i = int.Parse((sender as TextBlock).Uid);
            (sender as TextBlock).Tag = "1";
            if (evnMouseDown != null)
                evnMouseDown(moddata.DeviceID, IOside.TX, i);
        }

        /// <summary>
        /// Raised for any button release over the row.
        /// </summary>
        private void tx_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int ch = int.Parse((sender as TextBlock).Uid);
            if (evnMouseUp != null)
                evnMouseUp(moddata.DeviceID, IOside.TX, ch);
        }

        /// <summary>
        /// A left double-click on an RX row asks Dnet to unsubscribe that channel and raises
        /// nothing.
        /// </summary>
        private void rxBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                int ch = int.Parse((sender as TextBlock).Uid);
                Dnet.dnet_Set_UNsubscription(new tag_module_header(moddata.DeviceID, ch));
                return;
            }
            else if (e.RightButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                int ch = int.Parse((sender as TextBlock).Uid);
                frmInputBox frm = new frmInputBox(Dnet.DnetDevices[moddata.DeviceID].rxChanData[ch].DisplayName, "Change RX Channel Name", "Change Name to Channel " + (ch + 1).ToString());
                frm.ShowDialog();
                if (frm.ResultType)
                {
                    // RX renames are addressed by the device's IP string rather than its ID, with
                    // the same number and text format as TX.
                    Dnet.dnet_set_rx_channel_name(Dnet.DnetDevices[moddata.DeviceID].ipString, (UInt16)(ch + 1), ch.ToString() + '!' + frm.ResultText);
                }
                return;
            }

            int i = int.Parse((sender as TextBlock).Uid);
            (sender as TextBlock).Tag = "1";
            if (evnMouseDown != null)
                evnMouseDown(moddata.DeviceID, IOside.RX, i);
        }

        private void rx_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int ch = int.Parse((sender as TextBlock).Uid);
            if (evnMouseUp != null)
                evnMouseUp(moddata.DeviceID, IOside.RX, ch);
        }

        /// <summary>
        /// Resets the RX row's Tag to "0" when the pointer leaves it.
        /// </summary>
        private void rxBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            int i = int.Parse((sender as TextBlock).Uid);
            (sender as TextBlock).Tag = "0";
        }

        /// <summary>
        /// A right double-click on the name opens the rename dialog. The flag is set first so the
        /// body press that follows is swallowed.
        /// </summary>
        private void txtDeviceName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed && e.ClickCount == 2) 
            {
                this.disableMouseDown = true;

                frmInputBox frm = new frmInputBox(Dnet.DnetDevices[moddata.DeviceID].DeviceNameDisplay, "Change Device Name", "Device Name");
                frm.ShowDialog();
                if (frm.ResultType)
                {
                    // The name is prefixed with the last two MAC bytes in hex, e.g. bytes 0x1A and
                    // 0x2B give "1A-2B", then "1A2B", and "1A2B!NewName" is sent.
                    string mac5 = BitConverter.ToString(new byte[] { Dnet.DnetDevices[moddata.DeviceID].devInfo.MAC[4], Dnet.DnetDevices[moddata.DeviceID].devInfo.MAC[5] });
                    mac5 = mac5.Replace("-", "");

                    Dnet.dnet_set_device_name(moddata.DeviceID, mac5 + '!' + frm.ResultText);
                }

            }
        }

        /// <summary>
        /// Shows one detail window at a time: a second call while it is open only focuses the
        /// existing window.
        /// </summary>
        private void ShowTT() 
        {
            if (det != null)
            {
                det.Focus();
                return;
            }

            string MCUver = Dnet.DnetDevices[moddata.DeviceID].MCUver;
            string FPGAver = Dnet.DnetDevices[moddata.DeviceID].FPGAver;

            List<frmDetail.DetailData> list = new List<frmDetail.DetailData>();
            list.Add(new frmDetail.DetailData("Device Name", Dnet.DnetDevices[moddata.DeviceID].DeviceNameDisplay));
            list.Add(new frmDetail.DetailData("MCU Version", MCUver));
            list.Add(new frmDetail.DetailData("FPGA Version", FPGAver));
            list.Add(new frmDetail.DetailData("Model Name", Dnet.DnetDevices[moddata.DeviceID].ModelName));
            list.Add(new frmDetail.DetailData("IP Address", Dnet.DnetDevices[moddata.DeviceID].ipString));
            list.Add(new frmDetail.DetailData("MAC Address", Dnet.DnetDevices[moddata.DeviceID].MacString));
            list.Add(new frmDetail.DetailData("Link Speed", Dnet.DnetDevices[moddata.DeviceID].LinkSpeed.ToString()));
            list.Add(new frmDetail.DetailData("Sample Rate", Dnet.DnetDevices[moddata.DeviceID].Samplerate.ToString()));

            // The window opens at the cursor position converted to screen coordinates.
            Point p = this.PointToScreen(Mouse.GetPosition(this));

            det = new frmDetail(list.ToArray());
            det.Left = p.X;
            det.Top = p.Y;
            // Clearing det on close lets the next call open a fresh window.
            det.Closed += (sen, args) => 
            {
                if (det != null)
                    det = null;
            };
            det.ShowDialog();
        }

        /// <summary>
        /// A left double-click on the image sends a subscription query while Left Ctrl is held.
        /// Otherwise it opens the details window; because ShowDialog is modal, the swallow flag is
        /// set only after that window closes.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2) 
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    Dnet.dnet_subscription_query(moddata.DeviceID);
                }
                else
                {
                    ShowTT();
                    this.disableMouseDown = true;
                }
            }
        }
    }
}
