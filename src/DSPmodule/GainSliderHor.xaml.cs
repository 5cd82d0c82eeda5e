/*
 * Shows and edits the gain, mute state and name of one output channel in a horizontal strip. The
 * header constructor, or SetModdata, builds HAdata from a module header, and every gain path reads
 * and writes HAdata.Gain. The gain can come from the sliDB slider, typed text, arrow keys or the
 * mouse wheel. Each path stores the new gain and then either sends it at once (SendDirectData) or
 * raises evnGainChange with the linked channels. While UpdateGain pushes stored values into the
 * controls, the RESupdate flag makes the slider's change handler return early instead of sending
 * them back. HAdata and modData must be set before any of these handlers run.
 */
using DSPcore.lib;
using System;
using System.Windows;
using System.Windows.Input;
using static DSPcore.lib.DSPdata;
using static DSPcore.lib.kStruct;
using DSP.Controls.Themes;
using System.ComponentModel;
using System.Text.RegularExpressions;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;


namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// GainSliderHor.xaml 的互動邏輯
    /// </summary>
    public partial class GainSliderHor : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region PROPERTY
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Every caller here passes the name explicitly, because these notifications come from
        /// methods and callbacks, not from property setters where CallerMemberName would fill it
        /// in.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        static double DefaultMAXdb = 0;
        /// <summary>
        /// Registered under the name "MaxDBvalue". The default of 0 selects the 0 dB scale until a
        /// header supplies the channel's maximum gain.
        /// </summary>
        public static readonly DependencyProperty MaxDBproperty = DependencyProperty.Register("MaxDBvalue", typeof(double), typeof(GainSliderHor), new FrameworkPropertyMetadata(DefaultMAXdb, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMAXdbChange)));
        public double MaxDBvalue
        {
            get { return (double)GetValue(MaxDBproperty); }
            set { SetValue(MaxDBproperty, value); }
        }
        static void onMAXdbChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderHor ctr = obj as GainSliderHor;
            if (ctr != null)
            {
                // WPF raises no change callback when a property is set to the value it already
                // holds, so this assignment does not re-enter the callback. The new maximum is
                // then forwarded to the slider, and the matching scale is picked.
                ctr.MaxDBvalue = (double)args.NewValue;
                ctr.sliDB.MaxDBvalue = (double)args.NewValue;
                ctr.SetLabel();
            }
        }
        /// <summary>
        /// The callbacks for ChannelLabel and MuteButton also raise PropertyChanged, because XAML
        /// bound through DataContext = this listens for it.
        /// </summary>
        static readonly DependencyProperty ChannelLabelProperty = DependencyProperty.Register("ChannelLabel", typeof(bool), typeof(GainSliderHor), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onChannelLabelChange)));
        public bool ChannelLabel
        {
            get { return (bool)GetValue(ChannelLabelProperty); }
            set { SetValue(ChannelLabelProperty, value); }
        }
        static void onChannelLabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderHor ctr = obj as GainSliderHor;
            if (ctr != null)
            {
                ctr.ChannelLabel = (bool)args.NewValue;
                ctr.OnPropertyChanged("ChannelLabel");
            }
        }
        static readonly DependencyProperty MuteButtonProperty = DependencyProperty.Register("MuteButton", typeof(bool), typeof(GainSliderHor), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMuteButtonChange)));
        public bool MuteButton
        {
            get { return (bool)GetValue(MuteButtonProperty); }
            set { SetValue(MuteButtonProperty, value); }
        }
        static void onMuteButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderHor ctr = obj as GainSliderHor;
            if (ctr != null)
            {
                ctr.MuteButton = (bool)args.NewValue;
                ctr.OnPropertyChanged("MuteButton");
            }
        }
        /// <summary>
        /// Only ThemeChange calls this, so the gain caption keeps its XAML text until the theme is
        /// first changed. The Thai caption gets a smaller right margin (1 instead of 5).
        /// </summary>
        private void UpdateLang()
        {
            if (pgmConfig.Lang == kStruct.Language.Thai)
            {
                txtGain.Text = "ความดัง";
                txtGain.Margin = new Thickness(0, 3, 1, 0);
            }
            else
            {
                txtGain.Text = "GAIN";
                txtGain.Margin = new Thickness(0, 3, 5, 0);
            }
        }
        /// <summary>
        /// Holds the channel's gain, limits, mute state and link list. It is created in SetModdata
        /// and stays null when the parameterless constructor is used.
        /// </summary>
        HA_DATA HAdata;
        Device_TYPE devType;
        public string bChannelLabel { get; set; } = "";
        public string bMuteTag { get; set; } = "";
        kStruct.tag_module_header modData;
        /// <summary>
        /// Starts true, so slider events raised before the first UpdateGain are ignored. UpdateGain
        /// leaves it false afterwards.
        /// </summary>
        bool RESupdate = true;
        /// <summary>
        /// When true, a gain change is sent through SendCurrentGain. Otherwise evnGainChange is
        /// raised, and the subscriber does the sending.
        /// </summary>
        public bool SendDirectData;
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public event ctrDataChange evnGainChange;
        #endregion

        /// <summary>
        /// No header is set here. SetLabel sees the default maximum of 0 and shows the 0 dB scale.
        /// </summary>
        public GainSliderHor()
        {
            InitializeComponent();
            DataContext = this;
            SetLabel();
        }
        /// <summary>
        /// SetModdata has to run before UpdateData, because UpdateData reads modData and HAdata.
        /// Local resources are then replaced by the current theme dictionary.
        /// </summary>
        public GainSliderHor(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            DataContext = this;
            modData = hdr;
            SetModdata(hdr);
            SetLabel();
            UpdateData();
            //start theme ctr
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            UpdateLang();
        }
        /// <summary>
        /// Assigning MaxDBvalue runs onMAXdbChange when the maximum differs from the current one,
        /// which updates the slider range and the scale. UpdateGain then shows the stored gain.
        /// </summary>
        public void SetModdata(tag_module_header hdr)
        {
            modData = hdr;
            devType = GETmodelData(hdr).DeviceTYPE;
            HAdata = new HA_DATA(hdr);
            HAdata.UpdateData();
            MaxDBvalue = HAdata.Gain.MaxGain;
            UpdateGain();
        }
        /// <summary>
        /// A positive maximum, such as 12, shows grd12Scale. A maximum of 0 or below shows
        /// grd0Scale.
        /// </summary>
        void SetLabel()
        {

            if (this.MaxDBvalue > 0)
            {
                grd0Scale.Visibility = Visibility.Collapsed;
                grd12Scale.Visibility = Visibility.Visible;
            }
            else
            {
                grd12Scale.Visibility = Visibility.Collapsed;
                grd0Scale.Visibility = Visibility.Visible;
            }
        }
        public void UpdateData()
        {
            // The name is always read from the output side of the device.
            bChannelLabel = DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.Output);
            OnPropertyChanged("bChannelLabel");
            bMuteTag = HAdata.MuteStyle;
            OnPropertyChanged("bMuteTag");
            UpdateGain();
        }
        /// <summary>
        /// Refreshes only the part named by the module type. Types other than these three are
        /// ignored.
        /// </summary>
        public void UpdateData(MODULE_TYPE mod)
        {
            if (mod == MODULE_TYPE.CHANNEL_NAME)
            {
                bChannelLabel = DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.Output);
                OnPropertyChanged("bChannelLabel");
            }
            else if (mod == MODULE_TYPE.GRAPHIC_GAIN)
                UpdateGain();
            else if (mod == MODULE_TYPE.MUTE_SW)
            {
                bMuteTag = HAdata.MuteStyle;
                OnPropertyChanged("bMuteTag");
            }
        }

        /// <summary>
        /// Setting sliDB.dbValue may raise the slider's change event. RESupdate makes that handler
        /// return without storing or sending the value again.
        /// </summary>
        public void UpdateGain()
        {
            RESupdate = true;
            sliDB.dbValue = HAdata.Gain.Gain_db;
            txtDB.Text = HAdata.Gain.Gain_str_short;
            RESupdate = false;
        }
        /// <summary>
        /// Stores the slider value and refreshes the short text. The value is then routed once,
        /// directly or through the event.
        /// </summary>
        private void sliDB_evnValueChange(double dbValue)
        {
            if (RESupdate) return;
            HAdata.Gain.Gain_db = dbValue;
            txtDB.Text = HAdata.Gain.Gain_str_short;
            if (SendDirectData)
            {
                HAdata.Gain.SendCurrentGain();
            }
            else
            {
                if (evnGainChange != null)
                    evnGainChange(HAdata.Gain.chLink, MODULE_TYPE.GRAPHIC_GAIN);
            }
        }
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The label's content is parsed with its spaces removed, so "- 6" becomes -6.
            // double.Parse uses the current culture and throws if the content is not a number.
            double data = double.Parse((((sender as System.Windows.Controls.Label).Content).ToString()).Replace(" ", ""));
            // Only the slider is moved here; nothing is written to HAdata in this method.
            sliDB.dbValue = data;
        }
        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            // Each click switches the channel between muted and unmuted.
            HAdata.Mute = HAdata.Mute == kMUTE.DSP_MUTE ? kMUTE.DSP_UNMUTE : kMUTE.DSP_MUTE;
            // This only refreshes the bound mute style.
            bMuteTag = HAdata.MuteStyle;
            OnPropertyChanged("bMuteTag");
        }
        /// <summary>
        /// While true, the bound txtEditName box is shown for renaming.
        /// </summary>
        public bool bEditName { set; get; }
        /// <summary>
        /// A double left click starts editing with the current name. A single click while editing
        /// commits the new name: it updates the label, leaves edit mode and stores the name through
        /// SET_CHANNEL_STRIP.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if  (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                txtEditName.Text = bChannelLabel;
                bEditName = true;
                OnPropertyChanged("bEditName");
            }
            else if (e.ClickCount == 1 && bEditName)
            {
                bChannelLabel = txtEditName.Text;
                OnPropertyChanged("bChannelLabel");
                bEditName = false;
                OnPropertyChanged("bEditName");
                ManageDSP.SET_CHANNEL_STRIP(modData, txtEditName.Text);
            }
        }
        /// <summary>
        /// Enter commits the edit the same way a click does.
        /// </summary>
        private void txtEditName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                bEditName = false;
                OnPropertyChanged("bEditName");
                bChannelLabel = txtEditName.Text;
                OnPropertyChanged("bChannelLabel");
                ManageDSP.SET_CHANNEL_STRIP(modData, txtEditName.Text);
            }
        }
        /// <summary>
        /// Leaving the box also commits whatever text it holds.
        /// </summary>
        private void txtEditName_LostFocus(object sender, RoutedEventArgs e)
        {
            bChannelLabel = txtEditName.Text;
            OnPropertyChanged("bChannelLabel");
            bEditName = false;
            OnPropertyChanged("bEditName");
            ManageDSP.SET_CHANNEL_STRIP(modData, txtEditName.Text);
        }
        private void txtDB_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // The text is split on '-', and the last piece is parsed with the invariant
                // culture. "-6.5" gives ["", "6.5"], which parses to 6.5. "3-" gives ["3", ""],
                // which fails to parse.
                var tempo = (sender as System.Windows.Controls.TextBox).Text.Split("-");
                double dbVal;
                if (!double.TryParse(tempo[tempo.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dbVal))
                {
                    // Invalid text is replaced by the stored gain.
                    UpdateGain();
                    return;
                }
                if (tempo.Length > 1)
                {
                    // This is dbVal minus twice dbVal, which negates it: 6.5 becomes -6.5.
                    dbVal = dbVal - (dbVal * 2);
                }
                // Clamps to the channel's limits. With MaxGain 12, a typed 20 is stored as 12.
                if (dbVal > HAdata.Gain.MaxGain)
                    dbVal = HAdata.Gain.MaxGain;
                else if (dbVal < HAdata.Gain.MinGain)
                    dbVal = HAdata.Gain.MinGain;
                HAdata.Gain.Gain_db = dbVal;
                // The redraw runs under RESupdate, so the single send below is the only one.
                UpdateGain();
                
                if (SendDirectData)
                {
                    HAdata.Gain.SendCurrentGain();
                }
                else
                {
                    if (evnGainChange != null)
                        evnGainChange(HAdata.Gain.chLink, MODULE_TYPE.GRAPHIC_GAIN);
                }
            }
        }

        private void txtDB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys step the stored gain, redraw, and send it as a slider move does.
            if (e.Key == Key.Up)
            {
                HAdata.Gain.INCgain();
                UpdateGain();
                // UpdateGain has already cleared RESupdate, so this call is not skipped. It writes
                // back the same stored value and sends it.
                sliDB_evnValueChange(HAdata.Gain.Gain_db);
            }
            else if (e.Key == Key.Down)
            {
                HAdata.Gain.DECgain();
                UpdateGain();
                sliDB_evnValueChange(HAdata.Gain.Gain_db);
            }
        }
        /// <summary>
        /// Any unconfirmed typed text is dropped, and the stored gain is shown again.
        /// </summary>
        private void txtDB_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateGain();
        }
        /// <summary>
        /// A positive delta steps up and a negative delta steps down. A delta of zero does nothing.
        /// </summary>
        private void txtDB_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                HAdata.Gain.INCgain();
                UpdateGain();
                sliDB_evnValueChange(HAdata.Gain.Gain_db);
            }
            else if(e.Delta < 0)
            {
                HAdata.Gain.DECgain();
                UpdateGain();
                sliDB_evnValueChange(HAdata.Gain.Gain_db);
            }
        }

        /// <summary>
        /// The first click only focuses the box. The click itself is swallowed so it does not also
        /// place the caret.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(Object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            System.Windows.Controls.TextBox? tb = sender as System.Windows.Controls.TextBox;
            if (tb != null)
            {
                if (!tb.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    e.Handled = true;
                    tb.Focus();
                }

            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {// Validation for when the user types into the box i.e. PreviewTextInput.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            // Input is rejected if it contains any character other than a digit, '.' or '-'. Only
            // the characters typed in this input event are checked, not the resulting whole text.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox? tb = sender as System.Windows.Controls.TextBox;
            if (tb != null)
            {
                // Selects the whole text so new typing replaces it.
                tb.SelectAll();
            }

        }
    }
}
