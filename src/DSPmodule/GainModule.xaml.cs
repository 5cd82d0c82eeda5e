/*
 * Holds a gain in dB as a dependency property and lets the user change it with a text box, a
 * slider, the mouse wheel, arrow keys or a reset button. Every user change first calls
 * stopFeedBack, which sets the shared ConnDSP feedback fields. Wheel, arrow and slider changes
 * only start GainTimmer, so a burst of steps raises evnGainChange once, when the FloodTime
 * interval elapses. Enter and the reset button raise it at once. Any change of Gain refreshes the
 * text and the slider through onGainChange and UpdateGain.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.DSPmodule;
public partial class GainModule {

	public int DeviceID;
	public const double DefaultGain = 0d;
	public delegate void GainEvent(int ID);
	public event GainEvent? evnGainChange;
	/// <summary>
	/// Acts as a one-shot debounce, because SendGain stops it on its first tick.
	/// </summary>
	readonly DispatcherTimer GainTimmer = new();
	public double Gain {
		get => (double)GetValue(GainProperty);
		set { SetValue(GainProperty, value); }
	}

	public static readonly DependencyProperty GainProperty = DependencyProperty.Register("Gain", typeof(double), typeof(GainModule),
		new FrameworkPropertyMetadata(DefaultGain, FrameworkPropertyMetadataOptions.AffectsRender, onGainChange));

	public GainModule() {
		InitializeComponent();
		GainTimmer.Tick += SendGain;
		GainTimmer.Interval = pgmConfig.FloodTime;
	}
	private static void onGainChange(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
		var ctr = obj as GainModule;
		if (ctr != null) {
			// Re-assigning the same value raises no second change; UpdateGain then redraws the
			// text and the slider.
			ctr.Gain = (double)args.NewValue;
			ctr.UpdateGain();
		}
	}
	private void stopFeedBack() {
		ConnDSP.FeedBackEnableCount = 1;
		ConnDSP.FeedBackResOnce = "INPUT";
		ConnDSP.FeedBackEnable = false;
	}
	private void NumberValidationTextBox(object sender, TextCompositionEventArgs e) {
		// Blocks typed text that contains any character other than a digit, dot or minus sign; it
		// does not check that the whole entry is a valid number.
		Regex regex = new Regex("[^0-9.-]+");
		e.Handled = regex.IsMatch(e.Text);
	}

	private void SelectAddress(object sender, RoutedEventArgs e) {
		if (sender is TextBox tb) tb.SelectAll();
	}

	private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e) {
		TextBox? tb = sender as TextBox;
		// A click on an unfocused box is consumed and only gives it focus, so that click does not
		// place the caret.
		if (tb?.IsKeyboardFocusWithin == false) {
			e.Handled = true;
			tb.Focus();
		}
	}
	public void UpdateGain() {
		txtGain.Text = Gain.ToString("#,##0.00");
		// Setting the slider here fires sldGain_ValueChanged, which ignores differences below 0.2
		// dB, so this refresh does not write Gain back.
		sldGain.Value = Math.Round(TConvert.db2Value(Gain, sldGain.Minimum, sldGain.Maximum, dbSlide.ValueMin, dbSlide.ValueMax), 2);
	}

	private void SendGain(object? sender, EventArgs e) {
		GainTimmer.Stop();
		evnGainChange?.Invoke(DeviceID);
	}
	private void cmdGain_Click(object sender, RoutedEventArgs e) {
		Gain = DefaultGain;
		stopFeedBack();
		evnGainChange?.Invoke(DeviceID);
	}

	private void TxtGain_MouseWheel(object sender, MouseWheelEventArgs e) {
		if (e.Delta > 0) {
			stopFeedBack();
			// Each notch adds or subtracts dbScrollStep, computed in float. The timer starts only
			// if it is idle, so the interval is measured from the first step.
			Gain = (float)Gain + (float)dbScrollStep;
			if (!GainTimmer.IsEnabled) {
				GainTimmer.Start();
			}
		}
		else if (e.Delta < 0) {
			stopFeedBack();
			Gain = (float)Gain - (float)dbScrollStep;
			if (!GainTimmer.IsEnabled) {
				GainTimmer.Start();
			}
		}
	}

	private void TxtGain_PreviewKeyDown(object sender, KeyEventArgs e) {
		if (e.Key == System.Windows.Input.Key.Up) {
			stopFeedBack();
			Gain = (float)Gain + (float)dbScrollStep;
			if (!GainTimmer.IsEnabled) {
				GainTimmer.Start();
			}
		}
		else if (e.Key == System.Windows.Input.Key.Down) {
			stopFeedBack();
			Gain = (float)Gain - (float)dbScrollStep;
			if (!GainTimmer.IsEnabled) {
				GainTimmer.Start();
			}
		}
	}

	/// <summary>
	/// Discards any unconfirmed text and shows the current Gain again.
	/// </summary>
	private void TxtGain_LostFocus(object sender, RoutedEventArgs e) {
		txtGain.Text = Gain.ToString("#,##0.00");
	}

	private void TxtGain_KeyUp(object sender, KeyEventArgs e) {
		if (e.Key != System.Windows.Input.Key.Enter) {
			return;
		}
		stopFeedBack();
		e.Handled = true;
		try { Gain = double.Parse(txtGain.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture); }
		catch { }
		txtGain.Text = Gain.ToString("#,##0.00");
		evnGainChange?.Invoke(DeviceID);
	}

	private void sldGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
		double gaindB = TConvert.Value2db(sldGain.Value, sldGain.Minimum, sldGain.Maximum, TConvert.dbGainLog().ValueMin, TConvert.dbGainLog().ValueMax);
		gaindB = Math.Round(gaindB, 1);
		sldGain.ToolTip = gaindB.ToString();

		if (Gain != gaindB) {
			// Changes under 0.2 dB are ignored. With Gain at 1.0, a slider value of 1.1 is
			// dropped, but 1.5 is applied and debounced.
			if ((Gain - gaindB) >= 0.2 || (gaindB - Gain) >= 0.2) {
				Gain = gaindB;
				stopFeedBack();
				if (!GainTimmer.IsEnabled) {
					GainTimmer.Start();
				}
			}
		}
	}
}
