/*
 * Shows one dynamics module's parameters as knobs, text boxes, a knee slider, a mode list, a
 * bypass button, a response graph and a level meter. The values are held in a Limiter_EXP_DATA
 * object. Each edit path (knob drag, graph drag, Enter in a text box, Up/Down arrows, mode change,
 * bypass click) follows the same steps. It writes the new value into that object, refreshes the
 * matching controls through UpdateData(param), then raises evnDataChange with the channel link and
 * the parameter that changed. UpdateData() goes the other way, reloading every control from the
 * stored data while holding back graph redraws and mode-change reports.
 */
using DSPcore.lib;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DSP.Controls.Dynamics
{
    public partial class GraphLimiter : UserControl
    {
        /// <summary>
        /// Builds the control with a default data object from the field initializer and no module
        /// header, so chLink stays null and only the header text is set.
        /// </summary>
        public GraphLimiter()
        {
            this.InitializeComponent();
            UpdateLang();
        }

        /// <summary>
        /// Channel link taken from the data object in the main constructor. It is passed unchanged
        /// with every evnDataChange so listeners know which channels the edit belongs to.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Module header given to the main constructor and used to build the data object.
        /// </summary>
        public kStruct.tag_module_header modData;

        /// <summary>
        /// Main constructor: stores the header, sets the limiter type, builds the data object from
        /// header and type, then sets the bounds of every knob and the knee slider.
        /// </summary>
        public GraphLimiter(kStruct.tag_module_header hdr, LimiterType typ)
        {
            modData = hdr;
            this.InitializeComponent();
            // The modes in the order of DynamicsType, so a list index is the stored type.
            cboMode.ItemsSource = Enum.GetNames(typeof(DynamicsType));

            // The type setter only fires onLimitTypeChange when the value differs from the current
            // one (default Peak), so UpdateType is also called directly to make sure the attack
            // row and header match typ.
            this.LimitType = typ;
            UpdateType();
            // Replaces the default data object from the field initializer with one built from the
            // header and type; chLink must be read after this so it comes from the new object.
            expData = new Limiter_EXP_DATA(modData, typ);
            this.chLink = expData.chLink;

            // These DynamicConstaint bounds are the same ones the Enter-key handlers clamp typed
            // values to, so knob and text entry accept the same range.
            knbThld.MinValue = DynamicConstaint.ThreshMin;
            knbThld.MaxValue = DynamicConstaint.ThreshMax;

            // The ratio knob spans 1 to 100, the same range passed to Slide2db/db2Slide and the
            // clamp in txtRatio_KeyUp; changing one means changing all of them.
            knbRatio.MinValue = 1;
            knbRatio.MaxValue = 100;

            knbAtt.MinValue = DynamicConstaint.AttackMin;
            knbAtt.MaxValue = DynamicConstaint.AttackMax;

            knbHold.MinValue = DynamicConstaint.HoldMin;
            knbHold.MaxValue = DynamicConstaint.HoldMax;

            knbRel.MinValue = DynamicConstaint.ReleaseMin;
            knbRel.MaxValue = DynamicConstaint.ReleaseMax;

            sldKnee.MinValue = DynamicConstaint.KneeMin;
            sldKnee.MaxValue = DynamicConstaint.KneeMax;
        }

        /// <summary>
        /// Passes a meter level straight to the limit meter; nothing is stored here.
        /// </summary>
        public void UpdateVU(sbyte vuLevel)
        {
            ctrVULimit.posvalue = vuLevel;
        }

        /// <summary>
        /// Shows the attack row only for RMS; for Peak it is hidden, and any other type leaves it
        /// as it was. The header is then rewritten because its text depends on the type.
        /// </summary>
        private void UpdateType()
        {
            if (LimitType == LimiterType.RMS)
            {
                stkAttack.Visibility = Visibility.Visible;
            }
            else if (LimitType == LimiterType.Peak)
            {
                // Hidden rather than Collapsed, so the row keeps its layout space and the other
                // controls do not shift.
                stkAttack.Visibility = Visibility.Hidden;
            }

            UpdateLang();
        }

        /// <summary>
        /// Display language with English as default; a change runs onLangChange, which rewrites the
        /// header.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang",
            typeof(kStruct.Language), typeof(GraphLimiter),
            new FrameworkPropertyMetadata(kStruct.Language.English, FrameworkPropertyMetadataOptions.AffectsRender, new  PropertyChangedCallback(onLangChange)));

        public kStruct.Language Lang
        {
            get { return (kStruct.Language)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }

        /// <summary>
        /// Casts the sender and ignores it if it is not a GraphLimiter. Setting Lang to the value
        /// it already holds raises no further change, so the call does not loop.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GraphLimiter clk = obj as GraphLimiter;
            if (clk != null)
            {
                clk.Lang = (kStruct.Language)args.NewValue;
                clk.UpdateLang();
            }
        }

        /// <summary>
        /// Picks the header from language and limiter type together: English shows the bare type
        /// name, Thai puts a Thai word before it. Any other language or type leaves the header text
        /// unchanged.
        /// </summary>
        private void UpdateLang()
        {
            if (Lang == kStruct.Language.English)
            {
                if (LimitType == LimiterType.RMS)
                {
                    txtHeader.Text = "RMS";
                }
                else if (LimitType == LimiterType.Peak)
                {
                    txtHeader.Text = "Peak";
                }
            }
            else if (Lang == kStruct.Language.Thai)
            {
                if (LimitType == LimiterType.RMS)
                {
                    txtHeader.Text = "ลิมิเตอร์ RMS";
                }
                else if (LimitType == LimiterType.Peak)
                {
                    txtHeader.Text = "ลิมิเตอร์ Peak";
                }
            }
        }

        /// <summary>
        /// Limiter type with Peak as default; a change runs onLimitTypeChange, which re-applies
        /// UpdateType.
        /// </summary>
        private static readonly DependencyProperty LimitTypeProperty = DependencyProperty.Register("LimitType",
            typeof(LimiterType), typeof(GraphLimiter),
            new FrameworkPropertyMetadata(LimiterType.Peak, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onLimitTypeChange)));

        public LimiterType LimitType
        {
            get { return (LimiterType)GetValue(LimitTypeProperty); }
            set { SetValue(LimitTypeProperty, value); }
        }

        /// <summary>
        /// Same pattern as onLangChange: reassigning the new value raises nothing more, then the
        /// attack row and header are refreshed.
        /// </summary>
        private static void onLimitTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GraphLimiter clk = obj as GraphLimiter;
            if (clk != null)
            {
                clk.LimitType = (LimiterType)args.NewValue;
                clk.UpdateType();
            }
        }

        /// <summary>
        /// Default data object so the parameterless constructor has something to read; the main
        /// constructor replaces it.
        /// </summary>
        private Limiter_EXP_DATA expData = new Limiter_EXP_DATA();

        /// <summary>
        /// Copies one stored parameter from expData into its knob or slider, its text box and, for
        /// threshold, ratio, knee and type, the graph. It never raises evnDataChange, so callers
        /// report changes themselves.
        /// </summary>
        public void UpdateData(kStruct.Limiter_Param_Type param)
        {
            // Requests whose enum value is below bypass do nothing; every branch handled here sits
            // at or above it in the enum order.
            if (param >= kStruct.Limiter_Param_Type.bypass)
            {
                if (param == kStruct.Limiter_Param_Type.Threshold)
                {
                    knbThld.Value = expData.Threshold;
                    txtThld.Text = expData.Threshold.ToString("0.00");

                    // The graph is moved too, so the threshold marker tracks knob, typed and
                    // arrow-key changes alike.
                    dynLimiter.ThresholdPos = expData.Threshold;
                }
                else if (param == kStruct.Limiter_Param_Type.Ratio)
                {
                    // The knob holds a mapped position, not the ratio itself: Slide2db turns the
                    // stored ratio into that position, and knbRatio_evnValueChange maps back with
                    // db2Slide. The text shows the ratio to one decimal, e.g. 4 as "4.0".
                    knbRatio.Value = TConvert.Slide2db(expData.UserRatio, 1, 100, 1, 100);
                    txtRatio.Text = expData.UserRatio.ToString("0.0");

                    dynLimiter.Ratio = expData.UserRatio;
                }
                else if (param == kStruct.Limiter_Param_Type.attack)
                {
                    // Attack, hold and release have no graph counterpart; only knob and text are
                    // set, with the text rounded to a whole number.
                    knbAtt.Value = expData.attack;
                    txtAtt.Text = expData.attack.ToString("0");
                }
                else if (param == kStruct.Limiter_Param_Type.hold)
                {
                    knbHold.Value = expData.hold;
                    txtHold.Text = expData.hold.ToString("0");
                }
                else if (param == kStruct.Limiter_Param_Type.release)
                {
                    knbRel.Value = expData.release;
                    txtRel.Text = expData.release.ToString("0");

                    // Release values below 81 show in red, others in white; knbRel_evnValueChange
                    // applies the same rule and both must stay in step.
                    if (expData.release < 81)
                    {
                        txtRel.Foreground = Brushes.Red;
                    }
                    else
                    {
                        txtRel.Foreground = Brushes.White;
                    }
                }
                else if (param == kStruct.Limiter_Param_Type.knee)
                {
                    sldKnee.Value = expData.knee;
                    txtKnee.Text = expData.knee.ToString("0");

                    // The knee is cast to ushort when stored, so the graph always gets a whole
                    // number.
                    dynLimiter.Knee = expData.knee;
                }
                else if (param == kStruct.Limiter_Param_Type.bypass)
                {
                    // As on the other limiter buttons, the image shows the stored bypass: "off"
                    // while the limiter works; "on" while bypassed, and the meter is disabled.
                    if (expData.bypass == kBYPASS.BYPASS_OFF)
                    {
                        cmdBypass.Tag = "eq_off_small";
                    }
                    else
                    {
                        cmdBypass.Tag = "eq_on_small";
                        ctrVULimit.DisableVU();
                    }
                }
                else if (param == kStruct.Limiter_Param_Type.type)
                {
                    // Only selects a mode whose index exists in the list; an out-of-range stored
                    // type leaves the current selection.
                    if (expData.type < cboMode.Items.Count)
                    {
                        cboMode.SelectedIndex = expData.type;
                    }
                    // Ratio has no meaning shown for Expand and Gate, so its row is hidden for
                    // those and shown for the other types.
                    if (expData.dynamicType == DynamicsType.Expand || expData.dynamicType == DynamicsType.Gate)
                    {
                        stkRatio.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        stkRatio.Visibility = Visibility.Visible;
                    }
                    dynLimiter.ctrDynamicType = expData.dynamicType;
                }
            }
        }

        /// <summary>
        /// Reloads every control from the data object. The order is required: the flag first, then
        /// expData.UpdateData so all branches read values after it, then the graph is held back,
        /// then all eight parameters, then one redraw.
        /// </summary>
        public void UpdateData()
        {
            // Setting the mode list's selection below fires cboMode_SelectionChanged; this flag
            // makes it return at once, so a reload is not reported back as a user edit.
            RESupdate = true;

            expData.UpdateData();

            // Each parameter branch pushes a value into the graph; holding redraws until the end
            // draws the curve once instead of after each setter.
            dynLimiter.BreakRedraw = true;

            UpdateData(kStruct.Limiter_Param_Type.Threshold);
            UpdateData(kStruct.Limiter_Param_Type.Ratio);
            UpdateData(kStruct.Limiter_Param_Type.attack);
            UpdateData(kStruct.Limiter_Param_Type.hold);
            UpdateData(kStruct.Limiter_Param_Type.release);
            UpdateData(kStruct.Limiter_Param_Type.knee);
            UpdateData(kStruct.Limiter_Param_Type.bypass);
            UpdateData(kStruct.Limiter_Param_Type.type);

            dynLimiter.BreakRedraw = false;
            dynLimiter.Redraw();

            // Cleared only after the type branch has run, so the selection set above is still
            // covered.
            RESupdate = false;
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // Each click switches the stored bypass over. The refresh and the report to the host
            // follow from the new value.
            expData.bypass = expData.bypass == kBYPASS.BYPASS_OFF ? kBYPASS.BYPASS_ON : kBYPASS.BYPASS_OFF;
            UpdateData(kStruct.Limiter_Param_Type.bypass);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.bypass);
            }
        }

        /// <summary>
        /// The slider value is truncated to a whole number when stored, e.g. 6.8 becomes 6.
        /// </summary>
        private void sldKnee_evnValueChange(double dbValue)
        {
            expData.knee = (ushort)(dbValue);
            UpdateData(kStruct.Limiter_Param_Type.knee);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.knee);
            }
        }

        /// <summary>
        /// Public flag that silences the mode list's handler while set; UpdateData() sets and
        /// clears it around a full reload.
        /// </summary>
        public bool RESupdate = false;
        private void cboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RESupdate) return;

            // The list index is the stored type, because the list is filled in DynamicsType order.
            // UpdateData(type) then sets ratio visibility and the graph mode.
            expData.type = (byte)cboMode.SelectedIndex;
            UpdateData(kStruct.Limiter_Param_Type.type);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.type);
            }
        }

        /// <summary>
        /// The knob value is truncated toward zero when stored, e.g. -12.7 becomes -12, and the
        /// knob, text and graph are then reset to that stored value.
        /// </summary>
        private void knbThld_evnValueChange(int DeviceID, double Value)
        {
            expData.Threshold = (short)Value;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Threshold);
            }
        }

        private void knbRatio_evnValueChange(int DeviceID, double Value)
        {
            // Maps the knob position back to a ratio, the inverse of the Slide2db call in
            // UpdateData(Ratio); the ratio is stored as a double without rounding.
            double dVal = TConvert.db2Slide(Value, 1, 100, 1, 100);
            expData.UserRatio = dVal;
            UpdateData(kStruct.Limiter_Param_Type.Ratio);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Ratio);
            }
        }

        /// <summary>
        /// Sets only the text, leaving the knob where the user moved it, and reports the change.
        /// Hold and release below follow the same pattern.
        /// </summary>
        private void knbAtt_evnValueChange(int DeviceID, double Value)
        {
            expData.attack = (ushort)Value;
            txtAtt.Text = expData.attack.ToString("0");

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.attack);
            }
        }

        private void knbHold_evnValueChange(int DeviceID, double Value)
        {
            expData.hold = (ushort)Value;
            txtHold.Text = expData.hold.ToString("0");

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.hold);
            }
        }

        private void knbRel_evnValueChange(int DeviceID, double Value)
        {
            // Same colour rule as in UpdateData(release), applied here because this handler does
            // not go through it.
            expData.release = (ushort)Value;
            txtRel.Text = expData.release.ToString("0");

            if (expData.release < 81)
            {
                txtRel.Foreground = Brushes.Red;
            }
            else
            {
                txtRel.Foreground = Brushes.White;
            }

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.release);
            }
        }

        /// <summary>
        /// Dragging the threshold on the graph takes the same path as the threshold knob: truncate,
        /// store, refresh knob, text and graph, report.
        /// </summary>
        private void dynLimiter_evnValueChange(int DeviceID, double Value)
        {
            expData.Threshold = (short)Value;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Threshold);
            }
        }

        /// <summary>
        /// Leaving a box rewrites it from the stored value, so text typed without pressing Enter is
        /// discarded and nothing is reported. The other four LostFocus handlers do the same for
        /// their parameter.
        /// </summary>
        private void txtThld_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Threshold);
        }

        private void txtRatio_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Ratio);
        }

        private void txtAtt_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.attack);
        }

        private void txtHold_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.hold);
        }

        private void txtRel_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.release);
        }

        /// <summary>
        /// Raised after every user edit with the channel link and the parameter that changed; the
        /// new value itself is not passed and stays in the data object.
        /// </summary>
        public delegate void LimitEvent(int[] chl, kStruct.Limiter_Param_Type type);
        public event LimitEvent evnDataChange;

        //input validation helper
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            // Selects all text when the sender is a TextBox; any other sender is ignored.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Marks typed text as handled, so it is not entered, when it contains any character
            // other than a digit, a dot or a minus sign.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text); //regex on our keyboard input
        }
        /// <summary>
        /// A click on an unfocused box is swallowed and only focuses it, so the click does not
        /// place the caret; a click on a box that already has focus passes through.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                // If the text box is not yet focussed, stop further processing
                // of this click event and give it the focus.
                e.Handled = true;
                textBox.Focus();
            }
        }

        /// <summary>
        /// Up and Down step the threshold through the data object's INC/DEC, then refresh and
        /// report; any other key passes through untouched.
        /// </summary>
        private void txtThld_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Deal with Up and Down Arrow Key.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Threshold);
                UpdateData(kStruct.Limiter_Param_Type.Threshold);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Threshold);
                }
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Threshold);
                UpdateData(kStruct.Limiter_Param_Type.Threshold);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Threshold);
                }
            }
        }

        /// <summary>
        /// Arrow-key stepping for the ratio, same pattern as the threshold handler.
        /// </summary>
        private void txtRatio_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Deal with Up and Down Arrow Key.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Ratio);
                UpdateData(kStruct.Limiter_Param_Type.Ratio);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Ratio);
                }
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Ratio);
                UpdateData(kStruct.Limiter_Param_Type.Ratio);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Ratio);
                }
            }
        }

        /// <summary>
        /// Arrow-key stepping for the attack, same pattern as the threshold handler.
        /// </summary>
        private void txtAtt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Deal with Up and Down Arrow Key.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Attack);
                UpdateData(kStruct.Limiter_Param_Type.attack);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.attack);
                }
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Attack);
                UpdateData(kStruct.Limiter_Param_Type.attack);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.attack);
                }
            }
        }

        /// <summary>
        /// Arrow-key stepping for the hold, same pattern as the threshold handler.
        /// </summary>
        private void txtHold_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Deal with Up and Down Arrow Key.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Hold);
                UpdateData(kStruct.Limiter_Param_Type.hold);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.hold);
                }
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Hold);
                UpdateData(kStruct.Limiter_Param_Type.hold);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.hold);
                }
            }
        }

        /// <summary>
        /// Arrow-key stepping for the release, same pattern as the threshold handler.
        /// </summary>
        private void txtRel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Deal with Up and Down Arrow Key.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Release);
                UpdateData(kStruct.Limiter_Param_Type.release);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.release);
                }
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Release);
                UpdateData(kStruct.Limiter_Param_Type.release);

                if (evnDataChange != null)
                {
                    evnDataChange(this.chLink, kStruct.Limiter_Param_Type.release);
                }
            }
        }

        /// <summary>
        /// Commits typed threshold text on Enter only: parse, clamp to the knob's range, truncate,
        /// store, refresh, report.
        /// </summary>
        private void txtThld_KeyUp(object sender, KeyEventArgs e)
        {
            //handle keyboard typing only.
            if (e.Key != Key.Enter)
            {
                return;
            }

            // Handled is set before parsing, so Enter is consumed even when the text does not
            // parse.
            e.Handled = true;

            // Drop mouse wheel, edit the value directly
            Double tempV;
            // Parsed with the invariant culture, so a dot is the decimal mark whatever the system
            // locale; text that does not parse leaves the stored value and the box as they are.
            if (!Double.TryParse(txtThld.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempV)) return;
            //Validate Linebox
            if (tempV < DynamicConstaint.ThreshMin) tempV = DynamicConstaint.ThreshMin;
            if (tempV > DynamicConstaint.ThreshMax) tempV = DynamicConstaint.ThreshMax;

            // The clamped value is truncated toward zero, e.g. -20.9 becomes -20.
            expData.Threshold = (short)tempV;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Threshold);
            }
        }

        /// <summary>
        /// Ratio entry on Enter: clamps to 1 to 100 and stores without rounding, e.g. "150" becomes
        /// 100 and "0.5" becomes 1; the knob then moves through Slide2db.
        /// </summary>
        private void txtRatio_KeyUp(object sender, KeyEventArgs e)
        {
            //handle keyboard typing only.
            if (e.Key != Key.Enter)
            {
                return;
            }

            e.Handled = true;

            // Drop mouse wheel, edit the value directly
            Double tempV;
            if (!Double.TryParse(txtRatio.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempV)) return;
            //Validate Linebox
            if (tempV < 1) tempV = 1;
            if (tempV > 100) tempV = 100;

            expData.UserRatio = tempV;
            UpdateData(kStruct.Limiter_Param_Type.Ratio);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.Ratio);
            }
        }

        /// <summary>
        /// Attack entry on Enter: clamps to the attack bounds, then truncates, e.g. "12.9" is
        /// stored as 12.
        /// </summary>
        private void txtAtt_KeyUp(object sender, KeyEventArgs e)
        {
            //handle keyboard typing only.
            if (e.Key != Key.Enter)
            {
                return;
            }

            e.Handled = true;

            // Drop mouse wheel, edit the value directly
            Double tempV;
            if (!Double.TryParse(txtAtt.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempV)) return;
            //Validate Linebox
            if (tempV < DynamicConstaint.AttackMin) tempV = DynamicConstaint.AttackMin;
            if (tempV > DynamicConstaint.AttackMax) tempV = DynamicConstaint.AttackMax;

            expData.attack = (UInt16)tempV;
            UpdateData(kStruct.Limiter_Param_Type.attack);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.attack);
            }
        }

        /// <summary>
        /// Hold entry on Enter, same steps as attack with the hold bounds.
        /// </summary>
        private void txtHold_KeyUp(object sender, KeyEventArgs e)
        {
            //handle keyboard typing only.
            if (e.Key != Key.Enter)
            {
                return;
            }

            e.Handled = true;

            // Drop mouse wheel, edit the value directly
            Double tempV;
            if (!Double.TryParse(txtHold.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempV)) return;
            //Validate Linebox
            if (tempV < DynamicConstaint.HoldMin) tempV = DynamicConstaint.HoldMin;
            if (tempV > DynamicConstaint.HoldMax) tempV = DynamicConstaint.HoldMax;

            expData.hold = (UInt16)tempV;
            UpdateData(kStruct.Limiter_Param_Type.hold);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.hold);
            }
        }

        /// <summary>
        /// Release entry on Enter, same steps as attack with the release bounds; the refresh also
        /// reapplies the red/white colour rule.
        /// </summary>
        private void txtRel_KeyUp(object sender, KeyEventArgs e)
        {
            //handle keyboard typing only.
            if (e.Key != Key.Enter)
            {
                return;
            }

            e.Handled = true;

            // Drop mouse wheel, edit the value directly
            Double tempV;
            if (!Double.TryParse(txtRel.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tempV)) return;
            //Validate Linebox
            if (tempV < DynamicConstaint.ReleaseMin) tempV = DynamicConstaint.ReleaseMin;
            if (tempV > DynamicConstaint.ReleaseMax) tempV = DynamicConstaint.ReleaseMax;

            expData.release = (UInt16)tempV;
            UpdateData(kStruct.Limiter_Param_Type.release);

            if (evnDataChange != null)
            {
                evnDataChange(this.chLink, kStruct.Limiter_Param_Type.release);
            }
        }
    }
}
