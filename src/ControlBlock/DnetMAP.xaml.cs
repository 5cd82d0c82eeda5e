using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using DSPcore.lib;

namespace DSP.Controls.ControlBlock;

/// <summary>
/// Dnet device map for Left - Right
/// </summary>
public partial class DnetMAP : UserControl
{
    /// <summary>
    /// Tools command events
    /// </summary>
    public event ToolsCommand evnTools;

    /// <summary>
    /// device numbers
    /// </summary>
    private int DeviceNum;
    /// <summary>
    /// Device blocks indexed the same as Dnet.DnetDevices; slots can stay null until the device is
    /// created in UpdateBlock.
    /// </summary>
    private DnetDevice[] devDNET = new DnetDevice[0];

    /// <summary>
    /// Set false on close so DnetResponse ignores further device events.
    /// </summary>
    public bool formEnable = true;

    private const Byte ColorAlpha = 255;

    private System.Windows.Media.Color DragLineBrush;
    private System.Windows.Media.Color[] SourceLineBrush;
    /// <summary>
    /// Rubber-band line shown only while dragging from a channel; added to and removed from the
    /// grid on each drag.
    /// </summary>
    private Line tmpLine = new();
    /// <summary>
    /// One line per receive channel across all devices; index is a device's rxOffset plus its
    /// channel number.
    /// </summary>
    private Line[] subLine = new Line[0];

    private bool isFrmLoaded = false;

    // mouseDown device id
    private int isMouseDown = -1;
    // mouseDown IO side
    private IOside ioMouseDown = IOside.none;

    /// <summary>
    /// Channel row under the cursor at mouse down; only meaningful when ioMouseDown is RX or TX.
    /// </summary>
    private int chMouseDown = -1;
    /// <summary>
    /// Updated on every move while dragging a block, so each move applies only the delta since the
    /// last event.
    /// </summary>
    private Point MouseDownPoint;

    /// <summary>
    /// Number of lines already created in subLine; lines are only ever added, never removed, until
    /// ClearDevice.
    /// </summary>
    private int currentLine = 0;
    /// <summary>
    /// Height of one channel row; channel n sits at pos.Y + HeaderHeight + n * 16.
    /// </summary>
    private int txtBlockHeight = 16;
    /// <summary>
    /// From the block top to the middle of the first channel row (1 px border, 20 px header, half a
    /// row); clicks above that row count as the block header, used for moving.
    /// </summary>
    private int HeaderHeight = 29;

    private IOside mouseOverSide = IOside.none;
    private int mouseOverCH = -1;
    private int mouseOverDev = -1;

    /// <summary>
    /// Device Map initial
    /// </summary>
    public DnetMAP()
    {
        // The grid must exist before the constructor continues, since later steps add children to
        // it.
        InitializeComponent();

        // add response event
        Dnet.evnDnetData += new Dnet.NotifyDnetData(DnetResponse);

        // Drag Line brush
        CreateLineColor();

        // Built after CreateLineColor so DragLineBrush already holds its color.
        tmpLine = new Line();
        tmpLine.Stroke = new SolidColorBrush(DragLineBrush);
        tmpLine.StrokeThickness = 3;
        tmpLine.Visibility = Visibility.Hidden;
    }

    //Initial on form
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // form loaded
        isFrmLoaded = true;

        // arrange device block
        ArrangeBlock();

        // arrange line
        ArrangeLine();
    }

    /// <summary>
    /// clear device, for reload
    /// </summary>
    public void ClearDevice()
    {
        // Resets counters as well as arrays so the next UpdateBlock treats every device as new and
        // ArrangeLine recreates all lines.
        DeviceNum = 0;
        devDNET = new DnetDevice[0];
        subLine = new Line[0];
        currentLine = 0;
        mouseOverDev = -1;
        isMouseDown = -1;
        grdDnet.Children.Clear();
    }

    /// <summary>
    /// update block data
    /// </summary>
    public async void UpdateBlockData()
    {
        // Devices are refreshed one after another, each awaited before the next starts; the method
        // is async void, so callers cannot wait on it.
        for (int i = 0; i < DeviceNum; i++)
        {
            // Slots can still be null if a device was listed but its block was never created.
            if (devDNET[i] != null)
            {
                await devDNET[i].UpdateDevice();
            }
        }
    }

    /// <summary>
    /// update all VU meter data
    /// </summary>
    public async void UpdateVU()
    {
        for (int i = 0; i < DeviceNum; i++)
        {
            if (devDNET[i] != null)
            {
                await devDNET[i].UpdateVU();
            }
        }
    }

    /// <summary>
    /// update DNET block
    /// </summary>
    public bool UpdateBlock()
    {
        // get device numbers
        int num = Dnet.DnetDevices.Length;

        // need new Draw Map
        bool drawNew = false;

        // new device
        if (num != DeviceNum)
        {
            // resize Device Block
            Array.Resize(ref devDNET, num);

            // Create device block
            for (int i = DeviceNum; i < num; i++)
            {
                // Create device Block
                Dispatcher.Invoke(new Action(() =>
                {
                    // The lambda reads i, and Dispatcher.Invoke runs synchronously, so i still has
                    // the value of this pass.
                    devDNET[i] = new DnetDevice(i);

                    // add event
                    devDNET[i].evnMouseDown += new DnetDevice.MouseEvn(dev_evnMouseDown);
                    devDNET[i].evnMouseUp += new DnetDevice.MouseEvn(dev_evnMouseUP);

                    // set device size
                    grdDnet.Children.Add(devDNET[i]);
                    // Starting from DeviceNum keeps existing blocks; only the new tail from the
                    // resize gets created.
                    devDNET[i].UpdateDevice(i);

                    // update device done
                    Dnet.DnetDevices[i].Status = DeviceStatus.Ready;
                }
                ));
            }

            // re size Device List
            DeviceNum = num;

            // new Device, auto arrange
            drawNew = true;
        }
        // check exist devive
        else
        {
            // Same count means no device was added; only devices flagged ForUpdate are refreshed,
            // or created if their slot is still empty.
            for (int i = 0; i < DeviceNum; i++)
            {
                // Device exist, only for update
                if (Dnet.DnetDevices[i].Status == DeviceStatus.ForUpdate)
                {
                    // The status goes back to Ready only for a refresh; a newly created block
                    // keeps ForUpdate and is picked up again on a later pass.
                    if (devDNET[i] != null)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // update device block
                            devDNET[i].UpdateDevice(i);
                        }
                        ));

                        // reset ready
                        Dnet.DnetDevices[i].Status = DeviceStatus.Ready;
                    }
                    // Create device
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            // Create Device Block
                            devDNET[i] = new DnetDevice(i);

                            // add event
                            devDNET[i].evnMouseDown += new DnetDevice.MouseEvn(dev_evnMouseDown);
                            devDNET[i].evnMouseUp += new DnetDevice.MouseEvn(dev_evnMouseUP);

                            // Draw UI
                            grdDnet.Children.Add(devDNET[i]);
                        }
                        ));

                        // new Device, auto arrange
                        drawNew = true;
                    }
                }
            }
        }

        // True when blocks were created, telling the caller to rearrange the map and redraw lines.
        return drawNew;
    }

    /// <summary>
    /// arrange block
    /// </summary>
    public void ArrangeBlock()
    {
        // initial
        double x = 0;
        // Next free slot for a block without a saved position; blocks flow left to right and wrap
        // to a new row when the width runs out.
        double y = 0;
        // Horizontal gap placed before each auto-placed block.
        double delMargin = 10;
        // Vertical gap both above a row and between rows.
        double gapY = 10;
        // Bottom of the lowest block in the current row.
        double rowEnd = 0;

        // Blocks added since the last layout get their sizes, which endPos is taken from.
        grdDnet.UpdateLayout();

        // block arrange
        for (int i = 0; i < DeviceNum; i++)
        {
            // check exist
            if (devDNET[i] != null)
            {
                // check device name initial (already get from server device)
                if (Dnet.DnetDevices[i].ConstName != null && Dnet.DnetDevices[i].ConstName != "")
                {
                    // A zero position means no saved position, so the block is auto-placed.
                    DSPcore.lib.kStruct.tag_Point pos = new DSPcore.lib.kStruct.tag_Point(0, 0);

                    // get position
                    if (Dnet.DnetDevices[i].DevicePosID >= 0)
                    {
                        // A negative DevicePosID means no saved slot, so pos stays (0,0).
                        pos = Dnet.GetPos(Dnet.DnetDevices[i].DevicePosID);
                    }

                    // check position is arrange
                    if (pos.X > 0 && pos.Y > 0)
                    {
                        // calculate position
                        double newLeft = DSPcore.lib.TConvert.percent2Value(pos.X, grdDnet.ActualWidth);
                        // Saved positions are percentages of the grid size, so a block keeps its
                        // relative place when the control is resized.
                        double newTop = DSPcore.lib.TConvert.percent2Value(pos.Y, grdDnet.ActualHeight);

                        // Move Device
                        devDNET[i].MoveDevice(newLeft, newTop);
                    }
                    // arrange new position
                    else
                    {
                        // Move device
                        devDNET[i].MoveDevice(x + delMargin, y + gapY);

                        // update X position
                        x = devDNET[i].endPos.X;
                        rowEnd = Math.Max(rowEnd, devDNET[i].endPos.Y);

                        // check X over Device area
                        if (x + (devDNET[i].endPos.X - devDNET[i].pos.X) > grdDnet.ActualWidth)
                        {
                            // initial X
                            x = 0;

                            // Y + 1
                            y = rowEnd;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// arrange Dnet line
    /// </summary>
    public void ArrangeLine()
    {
        // Lines use ActualWidth and block positions, which only mean something after the control
        // has loaded.
        if (!isFrmLoaded)
        {
            return;
        }

        // current line number
        int num = 0;

        // get line offset for each device
        for (int i = 0; i < DeviceNum; i++)
        {
            // Receive lines are laid out device by device: with devices of 4 and 8 rx channels,
            // the offsets are 0 and 4 and 12 lines are needed.
            devDNET[i].rxOffset = num;
            num = num + devDNET[i].rxNum;
        }

        // check Rx size, resize Line
        if (currentLine < num)
        {
            //add line
            Array.Resize(ref subLine, num);

            // Only the lines past currentLine are new; existing lines keep their Uid and stay in
            // the grid.
            for (int i = currentLine; i < num; i++)
            {
                // new Line
                subLine[i] = new Line();

                // Line setting
                subLine[i].StrokeThickness = 3;
                // Half opacity so overlapping subscription lines remain visible.
                subLine[i].Opacity = 0.5;
                subLine[i].Visibility = Visibility.Hidden;

                // set subscription null
                subLine[i].Uid = "--";

                // add line to control
                grdDnet.Children.Add(subLine[i]);
            }

            // reset current line
            currentLine = num;

            // Color
            int gg = 0;
            // hh walks every line in rxOffset order while gg moves to the next color once per
            // device, so all lines of one receiving device share a color.
            int hh = 0;

            // Past the 33 palette entries the colors start again.
            for (int a = 0; a < DeviceNum; a++)
            {
                for (int i = 0; i < devDNET[a].rxNum; i++)
                {
                    // Colors are set for all lines again, so earlier lines also match any change
                    // in the per-device counts.
                    subLine[hh].Stroke = new SolidColorBrush(SourceLineBrush[gg % SourceLineBrush.Length]);
                    hh++;
                }
                gg++;
            }
        }

        // check subscription line
        for (int i = 0; i < DeviceNum; i++)
        {
            for (int j = 0; j < devDNET[i].rxNum; j++)
            {
                // Guards lines that do not exist yet when a device's rxNum grew after the last
                // resize.
                if (devDNET[i].rxOffset + j < currentLine)
                {
                    // check is vaild subscription
                    if (Dnet.DnetDevices[i].rxChanData[j].ReciveDevice != "")
                    {
                        // A subscription to a device or tx channel that cannot be found leaves the
                        // line's previous Uid unchanged.
                        int dev = Dnet.SearchDeviceName(Dnet.DnetDevices[i].rxChanData[j].ReciveDevice);
                        // device exist
                        if (dev >= 0)
                        {
                            // txCH exist
                            int ch = Dnet.SearchTXchName(dev, Dnet.DnetDevices[i].rxChanData[j].ReciveFromCH);
                            if (ch >= 0)
                            {
                                // Uid encodes "txDevice-txCh-rxDevice-rxCh"; DrawLine parses it
                                // back, so these four numbers and the '-' separator must stay in
                                // this order.
                                subLine[devDNET[i].rxOffset + j].Uid = dev + "-" + ch + "-" + i + "-" + j;
                            }
                        }
                    }
                    else
                    {
                        // "--" marks a line with no subscription; DrawLine hides it.
                        subLine[devDNET[i].rxOffset + j].Uid = "--";
                    }
                }
            }
        }

        // draw line
        DrawLine();
    }

    /// <summary>
    /// Draw Line
    /// </summary>
    private void DrawLine()
    {
        // A line runs from the right edge of the transmitting block to the left edge of the
        // receiving block, at the rows of their channels.
        for (int i = 0; i < currentLine; i++)
        {
            if (subLine[i].Uid == "--")
            {
                subLine[i].Visibility = Visibility.Hidden;
            }
            else
            {
                // Expects exactly four non-negative integers; a negative index would add another
                // '-' and shift the fields.
                string[] t = subLine[i].Uid.Split('-');
                int x1 = Int32.Parse(t[0]);
                int ch1 = Int32.Parse(t[1]);
                int x2 = Int32.Parse(t[2]);
                int ch2 = Int32.Parse(t[3]);

                subLine[i].X1 = devDNET[x1].endPos.X;
                // Example: channel 2 of a block at Y=100 gives 100 + 29 + 2*16 = 161.
                subLine[i].Y1 = devDNET[x1].pos.Y + HeaderHeight + (ch1 * txtBlockHeight);
                subLine[i].X2 = devDNET[x2].pos.X;
                subLine[i].Y2 = devDNET[x2].pos.Y + HeaderHeight + (ch2 * txtBlockHeight);

                subLine[i].Visibility = Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Draw single device line
    /// </summary>
    /// <param name="devID">device ID</param>
    private void DrawLine(int devID)
    {
        // re arrange for each line
        for (int i = 0; i < currentLine; i++)
        {
            // Same as DrawLine() but only moves lines touching devID, to keep block dragging
            // cheap.
            if (subLine[i].Uid == "--")
            {
                subLine[i].Visibility = Visibility.Hidden;
            }
            else
            {
                string[] t = subLine[i].Uid.Split('-');
                int x1 = Int32.Parse(t[0]);
                int ch1 = Int32.Parse(t[1]);
                int x2 = Int32.Parse(t[2]);
                int ch2 = Int32.Parse(t[3]);

                // Lines not connected to the moved device are left as they are.
                if (x1 == devID || x2 == devID)
                {
                    subLine[i].X1 = devDNET[x1].endPos.X;
                    subLine[i].Y1 = devDNET[x1].pos.Y + HeaderHeight + (ch1 * txtBlockHeight);
                    subLine[i].X2 = devDNET[x2].pos.X;
                    subLine[i].Y2 = devDNET[x2].pos.Y + HeaderHeight + (ch2 * txtBlockHeight);

                    subLine[i].Visibility = Visibility.Visible;
                }
            }
        }
    }

    /// <summary>
    /// Dnet line redraw, keep last one tobe last Index
    /// </summary>
    private void ReDrawLine()
    {
        // Removing and re-adding moves the lines to the end of the grid's children, so they draw
        // above blocks added after them.
        for (int i = 0; i < currentLine; i++)
        {
            // remove line
            grdDnet.Children.Remove(subLine[i]);
        }

        // re add line
        for (int i = 0; i < currentLine; i++)
        {
            // Order within subLine is kept, so later lines still draw over earlier ones.
            grdDnet.Children.Add(subLine[i]);
        }
    }

    /// <summary>
    /// DNET response evet
    /// </summary>
    private void DnetResponse(DeviceStatus sta, int devID)
    {
        // form close event
        if (!formEnable)
        {
            // Events can still come in after the form closes; touching the UI then is skipped.
            Dnet.evnDnetData -= DnetResponse;
            return;
        }

        // change status
        if (sta == DeviceStatus.RecListChange)
        {
            // new device exist
            if (UpdateBlock() == true)
            {
                // reget TXchannel name
                Dnet.GetTXchannelName = true;

                // Search subscription
                Dnet.dnet_subscription_query(devID);

                // arrange Device block & line
                Dispatcher.Invoke(new Action(() =>
                {
                    // ArrangeBlock needs grid sizes and ReDrawLine edits the grid, so both run on
                    // the UI thread.
                    ArrangeBlock();
                    // Lines are not rebuilt here; a later ReSetSubscribe event runs ArrangeLine.
                    ReDrawLine();
                }));

                // tell CheckList new UI is ready
                Dnet.DnetDevices[devID].CheckList.CreateUI = true;
            }
        }
        // device updated event
        else if (sta == DeviceStatus.ForUpdate)
        {
            // device not exist, new device
            UpdateBlock();
        }
        // subscription update
        else if (sta == DeviceStatus.ReSetSubscribe && devID < DeviceNum)
        {
            // update block channel name
            devDNET[devID].UpdateCHname();

            // UpdateCHname runs on the calling thread first; only line arrangement is marshalled
            // to the UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                // arrange subscription line
                ArrangeLine();
            }));

            // Cleared only after the lines are arranged.
            Dnet.CreateDnetUI = false;
        }
        // via block move, re arrange line
        else if (sta == DeviceStatus.ReSetMAP && devID < DeviceNum)
        {
            // update block channel name
            devDNET[devID].UpdateCHname();

            // Same as ReSetSubscribe except CreateDnetUI is left unchanged.
            Dispatcher.Invoke(new Action(() =>
            {
                // arrange subscription line
                ArrangeLine();
            }));
        }
    }

    /// <summary>
    /// device event when mouse down
    /// </summary>
    /// <param name="devID">device ID</param>
    /// <param name="side">RX (left) or TX (right) side</param>
    /// <param name="ch">Channel ID</param>
    private void dev_evnMouseDown(int devID, IOside side, int ch)
    {
        // From here until mouse up, isMouseDown >= 0 puts MouseMove in drag mode.
        isMouseDown = devID;
        ioMouseDown = side;
        chMouseDown = ch;
        // Starting point for the move deltas computed in UserControl_MouseMove.
        MouseDownPoint = Mouse.GetPosition(this);

        // side none means the header was clicked, which moves the block and needs no temp line.
        if (side != IOside.none)
        {
            // LEFT
            if (side == IOside.RX)
            {
                // show temp line
                tmpLine.Visibility = Visibility.Visible;

                // device Left
                tmpLine.X1 = devDNET[devID].pos.X;
                // A left-side (receive) channel anchors at the block's left edge, at that
                // channel's row.
                tmpLine.Y1 = devDNET[devID].pos.Y + HeaderHeight + (ch * txtBlockHeight);

                // tmp point
                tmpLine.X2 = tmpLine.X1;
                tmpLine.Y2 = tmpLine.Y1;

                // Add line to Viewport
                if (!grdDnet.Children.Contains(tmpLine))
                {
                    // tmpLine is added only once, even when mouse down fires again before mouse
                    // up.
                    grdDnet.Children.Add(tmpLine);
                }
            }
            // RIGHT
            else if (side == IOside.TX)
            {
                // show temp line
                tmpLine.Visibility = Visibility.Visible;

                // device Right
                tmpLine.X1 = devDNET[devID].endPos.X;
                // A right-side (transmit) channel anchors at the block's right edge.
                tmpLine.Y1 = devDNET[devID].pos.Y + HeaderHeight + (ch * txtBlockHeight);

                // tmp point
                tmpLine.X2 = tmpLine.X1;
                tmpLine.Y2 = tmpLine.Y1;

                // Add line to Viewport
                if (!grdDnet.Children.Contains(tmpLine))
                {
                    grdDnet.Children.Add(tmpLine);
                }
            }
        }
    }

    /// <summary>
    /// device event when mouse up
    /// </summary>
    /// <param name="devID">device ID</param>
    /// <param name="side">RX (left) or TX (right) side</param>
    /// <param name="ch">Channel ID</param>
    private void dev_evnMouseUP(int devID, IOside side, int ch)
    {
        // Drag mode ends in UserControl_MouseUp, which this event bubbles to, after the drop.
        // hidden Line
        tmpLine.Visibility = Visibility.Hidden;

        // Remove line from Viewport
        if (grdDnet.Children.Contains(tmpLine))
        {
            grdDnet.Children.Remove(tmpLine);
        }
    }

    /// <summary>
    /// Initial line colors
    /// </summary>
    private void CreateLineColor()
    {
        // Opaque white drag line.
        DragLineBrush = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)255, (byte)255, (byte)255);

        // One color per device, indexed by device number in ArrangeLine; past 33 devices the colors
        // repeat.
        SourceLineBrush = new System.Windows.Media.Color[33];

        SourceLineBrush[0] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)255, (byte)50, (byte)50);
        SourceLineBrush[1] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)0, (byte)140, (byte)255);
        SourceLineBrush[2] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)255, (byte)202, (byte)50);
        SourceLineBrush[3] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)255, (byte)0, (byte)255);
        SourceLineBrush[4] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)28, (byte)255, (byte)97);
        SourceLineBrush[5] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)58, (byte)110, (byte)165);
        SourceLineBrush[6] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)255, (byte)100, (byte)100);
        SourceLineBrush[7] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)50, (byte)255, (byte)180);
        SourceLineBrush[8] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)100, (byte)100, (byte)227);
        SourceLineBrush[9] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)100, (byte)100);
        SourceLineBrush[10] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)252, (byte)227);
        SourceLineBrush[11] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)140, (byte)252, (byte)227);
        SourceLineBrush[12] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)110, (byte)110, (byte)227);
        SourceLineBrush[13] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)25, (byte)227);
        SourceLineBrush[14] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)252, (byte)30);
        SourceLineBrush[15] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)252, (byte)227);
        SourceLineBrush[16] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)20, (byte)252, (byte)227);
        SourceLineBrush[17] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)100, (byte)252, (byte)100);
        SourceLineBrush[18] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)100, (byte)227);
        SourceLineBrush[19] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)252, (byte)50);
        SourceLineBrush[20] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)140, (byte)227);
        SourceLineBrush[21] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)140, (byte)50, (byte)227);
        SourceLineBrush[22] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)70, (byte)100);
        SourceLineBrush[23] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)90, (byte)252, (byte)30);
        SourceLineBrush[24] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)30, (byte)100);
        SourceLineBrush[25] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)100, (byte)200, (byte)227);
        SourceLineBrush[26] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)100, (byte)50, (byte)100);
        SourceLineBrush[27] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)90, (byte)227);
        SourceLineBrush[28] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)252, (byte)90);
        SourceLineBrush[29] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)90, (byte)252, (byte)227);
        SourceLineBrush[30] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)233, (byte)252, (byte)227);
        SourceLineBrush[31] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)28, (byte)163, (byte)97);
        SourceLineBrush[32] = System.Windows.Media.Color.FromArgb(ColorAlpha, (byte)0, (byte)255, (byte)0);
    }

    /// <summary>
    /// get device ID
    /// </summary>
    /// <param name="p">Mouse position</param>
    /// <returns>device ID</returns>
    private int GetDeviceID(Point p)
    {
        // check range
        for (int i = 0; i < DeviceNum; i++)
        {
            // Bounds are strict, so a point exactly on a block edge belongs to no device; the
            // first matching index wins where blocks overlap.
            if (devDNET[i].pos.X < p.X && devDNET[i].endPos.X > p.X &&
                devDNET[i].pos.Y < p.Y && devDNET[i].endPos.Y > p.Y)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Below the header, the left half of a block is its RX column and the right half its TX
    /// column.
    /// </summary>
    private IOside getIOSide(int devid, Point p)
    {
        if (devid < 0)
        {
            return IOside.none;
        }

        if (p.Y < (devDNET[devid].pos.Y + HeaderHeight - txtBlockHeight / 2))
        {
            return IOside.none;
        }

        if (p.X < (devDNET[devid].pos.X + devDNET[devid].endPos.X) / 2)
        {
            return IOside.RX;
        }
        else if (p.X > (devDNET[devid].pos.X + devDNET[devid].endPos.X) / 2)
        {
            return IOside.TX;
        }

        return IOside.none;
    }

    /// <summary>
    /// Rounds to the nearest row: half a row is added before dividing, so a point 7 pixels below
    /// the header top maps to 0 and 8 pixels maps to 1.
    /// </summary>
    private int getChID(int devID, Point p)
    {
        // check has device
        if (devID < 0)
        {
            return -1;
        }

        // Check Y is H port ch
        if (p.Y < (devDNET[devID].pos.Y + HeaderHeight - txtBlockHeight / 2))
        {
            return -1;
        }

        // check ch ID by Y
        int test = (int)((p.Y - devDNET[devID].pos.Y - HeaderHeight + (txtBlockHeight / 2)) / txtBlockHeight);

        // ch over device tx
        if (test >= (getIOSide(devID, p) == IOside.TX ? devDNET[devID].txNum : devDNET[devID].rxNum))
        {
            // Rows past the channel count of the side under the point are -1.
            return -1;
        }
        else if (test < 0)
        {
            test = -1;
        }

        return test;
    }

    /// <summary>
    /// Without a drag, only hover highlighting is updated; with one, the block or temp line follows
    /// the mouse.
    /// </summary>
    private void UserControl_MouseMove(object sender, MouseEventArgs e)
    {
        // mouse not down
        if (isMouseDown < 0)
        {
            Point p = Mouse.GetPosition(this);
            int id = GetDeviceID(p);

            // Clears the previous hover first so only one device is ever highlighted.
            if (mouseOverDev >= 0)
            {
                devDNET[mouseOverDev].SetMouseOverCH(IOside.none, -1);
                mouseOverDev = -1;
            }

            // not in device range
            if (id < 0)
            {
                return;
            }

            // set mouse over device
            mouseOverDev = id;

            // current IO side
            int ch = -1;
            IOside side = IOside.none;

            side = getIOSide(id, p);
            ch = getChID(id, p);

            // Set device mouseOver event
            devDNET[id].SetMouseOverCH(side, ch);
        }
        // mouse down IOside
        else
        {
            // The three drag modes follow ioMouseDown as set at mouse down.
            Point p = Mouse.GetPosition(this);

            // R - L side
            if (ioMouseDown == IOside.none)
            {
                // Device move
                double x = p.X - MouseDownPoint.X;
                // Delta since the last move; adding it to pos keeps the grab offset inside the
                // block.
                double y = p.Y - MouseDownPoint.Y;

                // save last position
                MouseDownPoint = p;

                // device move
                devDNET[isMouseDown].MoveDevice(x + devDNET[isMouseDown].pos.X, y + devDNET[isMouseDown].pos.Y);

                // cross devID line
                DrawLine(isMouseDown);
            }
            // left side
            else if (ioMouseDown == IOside.RX)
            {
                // line move
                tmpLine.X2 = p.X;
                // The temp line end follows the cursor even when it is not over a device.
                tmpLine.Y2 = p.Y;

                // check let device IO side device id
                int id = GetDeviceID(p);
                if (id >= 0)
                {
                    // set mouse over device
                    mouseOverDev = id;

                    int ch = -1;
                    IOside side = IOside.none;

                    // get device IO side
                    side = getIOSide(id, p);

                    // device exist, not L Left side
                    if (side == IOside.RX)
                    {
                        // A left (receive) port cannot connect to another left port, so it is not
                        // highlighted.
                        return;
                    }

                    // right side
                    ch = getChID(id, p);

                    // Set device mouseOver event
                    devDNET[id].SetMouseOverCH(side, ch);
                }
                else
                {
                    // remove pre device mouse over
                    if (mouseOverDev >= 0)
                    {
                        devDNET[mouseOverDev].SetMouseOverCH(IOside.none, -1);
                        mouseOverDev = -1;
                    }
                }
            }
            // Right side
            else if (ioMouseDown == IOside.TX)
            {
                // line move
                tmpLine.X2 = p.X;
                tmpLine.Y2 = p.Y;

                // check let device IO side device id
                int id = GetDeviceID(p);
                if (id >= 0)
                {
                    // set mouse over device
                    mouseOverDev = id;

                    int ch = -1;
                    IOside side = IOside.none;

                    // get device IO side
                    side = getIOSide(id, p);

                    // device exist, not R Right side
                    if (side == IOside.TX)
                    {
                        // A right (transmit) port cannot connect to another right port, so it is
                        // not highlighted.
                        return;
                    }

                    // left side
                    ch = getChID(id, p);

                    // Set device mouseOver event
                    devDNET[id].SetMouseOverCH(side, ch);
                }
                else
                {
                    // remove pre device mouse over
                    if (mouseOverDev >= 0)
                    {
                        devDNET[mouseOverDev].SetMouseOverCH(IOside.none, -1);
                        mouseOverDev = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Block moves save their position; port drags try to create a subscription where they are
    /// dropped.
    /// </summary>
    private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // mouse not down
        if (isMouseDown < 0)
        {
            return;
        }

        // mouse down (move block)
        if (ioMouseDown == IOside.none)
        {
            // get position in percentage
            double x = DSPcore.lib.TConvert.percent(devDNET[isMouseDown].pos.X, grdDnet.ActualWidth);
            // Saved as percentages so ArrangeBlock can restore them at any grid size.
            double y = DSPcore.lib.TConvert.percent(devDNET[isMouseDown].pos.Y, grdDnet.ActualHeight);

            // save position
            Dnet.SetPos(Dnet.DnetDevices[isMouseDown].DevicePosID, x, y);

            // position save
            if (evnTools != null)
            {
                // Lets the owner save the new position.
                evnTools.Invoke(new(), DSPcore.lib.kStruct.MODULE_TYPE.DNET, kCOMMAND.POSITION_SET);
            }
        }
        // fix mouse IOside down
        else
        {
            // The drop is judged by the port under the cursor, not the last highlighted one.
            Point p = Mouse.GetPosition(this);

            // always fix line position
            IOside mouseUpIO = IOside.none;
            int ch = -1;
            int id = GetDeviceID(p);
            if (id >= 0) // device sellect
            {
                mouseUpIO = getIOSide(id, p);
                ch = getChID(id, p);

                // Dropping on a header, the gap between ports or past the last row makes no
                // subscription.
                if (mouseUpIO != IOside.none && ch >= 0) // IO mark Mouse up
                {
                    // mouse down location
                    DSPcore.lib.kStruct.tag_module_header txline = new(isMouseDown, chMouseDown, 0, ioMouseDown);

                    // mouse up location
                    DSPcore.lib.kStruct.tag_module_header rxline = new(id, ch, 0, mouseUpIO);

                    // check and set subscription
                    Dnet.dnet_Set_Subscription(txline, rxline);
                }
            }

            // remove temporary line
            if (grdDnet.Children.Contains(tmpLine))
            {
                grdDnet.Children.Remove(tmpLine);
            }

            // clean mouse up
            for (int i = 0; i < DeviceNum; i++)
            {
                // Clears drag highlighting on every block, not only the target.
                devDNET[i].SetMouseUP();
            }
        }

        // reset mouseDown
        isMouseDown = -1;
    }

    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
        // Leaving the control ends any drag without saving or subscribing, and removes the temp line.
        isMouseDown = -1;
        grdDnet.Children.Remove(tmpLine);
    }

    private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
    }
}
