/*
 * Shows one device as a row that fades in and lists its number, ID, name, network addresses,
 * model, group, lag, mute state and status, all read from DSPdata.arrDevice and DSPdata.DeviceAr.
 * UpdateData copies those values into plain properties and raises PropertyChanged for each by
 * hand, because the setters raise nothing. Mouse presses share ckTimer and the click count: a
 * second press within one second raises evnSetting, and holding the press for that second sets
 * ConnDSP.DeviceIdentity to this device. The mute and edit buttons act on the same DeviceID.
 */
using System;
using System.Timers;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Application = System.Windows.Application;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.Device;

/// <summary>
///     DeviceColumn.xaml 的互動邏輯
/// </summary>
public partial class DeviceColumn : UserControl, INotifyPropertyChanged
{
    #region "Private parameter"
    /// <summary>
    /// DeviceID defaults to 0 until UpdateData(int) sets it, and ROW is set only through RowIND and
    /// shown as "ROW#".
    /// </summary>
    private int DeviceID, ROW;
    /// <summary>
    /// Set by the first fade tick, so later UpdateData calls do not start the fade again.
    /// </summary>
    private bool FirstUpdate;
    private readonly System.Timers.Timer ckTimer = new();
    /// <summary>
    /// Counts presses since ckTimer started; Timer_Tick clears it.
    /// </summary>
    private int ck = 0;
    private bool isPressed;
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region "Public parameter"

    #endregion
    #region "Public properties"
    public string devNumber { get; set; }

    public string devIDnum { get; set; }

    public string devName { get; set; }

    public string devIP { get; set; }

    public string devMAC { get; set; }

    public string devModel { get; set; }

    public string devGroup { get; set; }

    public string cmdEditContext { get; set; }

    public string cmdMuteContext { get; set; }

    public string labStatusContext { get; set; }

    public string labStatusContent { get; set; } = "";

    public string labLAG { get; set; }

    #endregion
    #region "Public event"

    public delegate void ctrCMD(int DeviceID);

    public event ctrCMD evnEDIT;

    public event ctrCMD evnSetting;
    #endregion

    private readonly DispatcherTimer tmrTransFrm = new DispatcherTimer();

    public DeviceColumn()
    {
        InitializeComponent();

        DataContext = this;

        // Elapsed fires on a pool thread, so the handler is marshalled to the UI thread, where ck
        // and isPressed are also changed.
        ckTimer.Elapsed += (s, e) => Dispatcher.Invoke(() => Timer_Tick(s, e));
        ckTimer.Interval = 1000;
        tmrTransFrm.Tick += TransFrm_Tick;
        // At 10 ms per tick and 0.1 opacity per tick, the fade from 0 to 1 takes about ten ticks.
        tmrTransFrm.Interval = new TimeSpan(0, 0, 0, 0, 10);
        Opacity = 0;
    }

    public void RowIND(int ind)
    {
        ROW = ind;
    }

    private void TransFrm_Tick(object sender, EventArgs e)
    {
        FirstUpdate = true;
        // Rounding to one decimal stops repeated 0.1 additions from drifting (0.1 + 0.2 gives
        // 0.30000000000000004), so the last step lands on exactly 1.0 and the stop check matches.
        Opacity = Math.Round(Opacity + 0.1, 1);
        if (Opacity >= 1)
            tmrTransFrm.Stop();
    }

    public void UpdateData(int devID)
    {
        DeviceID = devID;
        UpdateData();
    }

    public void UpdateData()
    {
        if (!FirstUpdate)
            tmrTransFrm.Start();

        // The lag is refreshed only while online. In any other mode labLAG keeps its last value,
        // or null if the device was never online.
        if (DSPdata.arrDevice[DeviceID].dev_Mode == kStruct.DEV_MODE.ONLINE)
            labLAG = DSPdata.DeviceAr[DeviceID].DevLag.ToString();
        OnPropertyChanged(nameof(labLAG));

        devNumber = $"{ROW}#";
        devIDnum = $"Device ID={DeviceID}";
        devName = DSPdata.arrDevice[DeviceID].devName;
        devIP = DSPdata.arrDevice[DeviceID].devIPstring;
        devMAC = DSPdata.arrDevice[DeviceID].devMACstring;
        devModel = DSPdata.arrDevice[DeviceID].ModelData.ModelName;
        devGroup = DSPdata.arrDevice[DeviceID].devGroupName;

        OnPropertyChanged(nameof(devNumber));
        OnPropertyChanged(nameof(devIDnum));
        OnPropertyChanged(nameof(devName));
        OnPropertyChanged(nameof(devIP));
        OnPropertyChanged(nameof(devMAC));
        OnPropertyChanged(nameof(devModel));
        OnPropertyChanged(nameof(devGroup));

        // A device in a group (GroupID above 0) gets an empty edit context. cmdEdit_Click uses the
        // same test and does nothing for grouped devices.
        if (DSPdata.arrDevice[DeviceID].Parameter.GroupID > 0)
            cmdEditContext = "";
        else
            cmdEditContext = "edit";
        OnPropertyChanged(nameof(cmdEditContext));

        // The context names the action the button offers, so an unmuted device shows "mute".
        if (DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute == kMUTE.DSP_UNMUTE)
            cmdMuteContext = "mute";
        else
            cmdMuteContext = "un_mute";
        OnPropertyChanged(nameof(cmdMuteContext));

        // A mode not listed here leaves labStatusContext at its previous value.
        switch (DSPdata.arrDevice[DeviceID].dev_Mode)
        {
            case kStruct.DEV_MODE.BOOT:
                labStatusContext = "bootmode";
                break;
            case kStruct.DEV_MODE.UPDATE:
                labStatusContext = "update";
                break;
            case kStruct.DEV_MODE.ONLINE:
                labStatusContext = "online";
                break;
            case kStruct.DEV_MODE.OFFLINE:
                labStatusContext = "offline";
                break;
            case kStruct.DEV_MODE.LOCK:
                labStatusContext = "lock";
                break;
            case kStruct.DEV_MODE.NOTREG:
                labStatusContext = "not_regis";
                break;
        }

        OnPropertyChanged(nameof(labStatusContext));
    }

    private void cmdMute_Click(object sender, RoutedEventArgs e)
    {
        ManageDSP.SYS_MUTE(DeviceID);
    }

    private void cmdEdit_Click(object sender, RoutedEventArgs e)
    {
        if (DSPdata.arrDevice[DeviceID].Parameter.GroupID == 0)
            evnEDIT?.Invoke(DeviceID);
    }

    /// <summary>
    /// Runs one second after the first press, on the UI thread like the presses. It clears the
    /// click count and, while the press is still held, sets ConnDSP.DeviceIdentity to this device,
    /// so holding the press identifies it.
    /// </summary>
    private void Timer_Tick(object sender, EventArgs e)
    {
        ck = 0;
        ckTimer.Stop();
        if (isPressed)
            ConnDSP.DeviceIdentity = DeviceID;
    }

    /// <summary>
    /// First press: the timer starts and ck becomes 1. Second press before the tick: ck becomes 2,
    /// evnSetting fires and ck resets, so a third press counts as a new first press.
    /// </summary>
    private void borCol_MouseDown(object sender, MouseButtonEventArgs e)
    {
        isPressed = true;
        if (!ckTimer.Enabled)
            ckTimer.Start();
        ck++;
        if (ck > 1)
        {
            evnSetting?.Invoke(DeviceID);
            ck = 0;
        }
    }

    private void borCol_MouseUp(object sender, MouseButtonEventArgs e)
    {
        isPressed = false;
        // Release and leave both write byte.MaxValue in place of this device's ID, which ends the
        // identification started by a held press.
        ConnDSP.DeviceIdentity = byte.MaxValue;
    }

    private void borCol_MouseLeave(object sender, MouseEventArgs e)
    {
        isPressed = false;
        ConnDSP.DeviceIdentity = byte.MaxValue;
    }
}
