/*
 * A WPF panel edits one high-pass or low-pass crossover stage, chosen by xOverType (0 runs the HPF
 * branches, 1 the LPF ones). Data flows from xovData into XoverParam (UpdateEQband), then onto the
 * knob, combo box and text (UpdateBand, displayTxt). User edits flow the other way: XoverParam is
 * changed, written into the matching HPF or LPF slot of xovData, then the owner is notified
 * through evnXover and related events. RESupdate stays true while the code itself fills the
 * controls, so the type combo's handler does not echo those changes back. CreateXover must run
 * before any other member touches xovData or XoverParam.
 */
using DSP.Controls.Knob;
using DSPcore.lib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DSP.Controls.Themes;

namespace DSP.Controls.EQ
{
	/// <summary>
	/// XoverFilter.xaml 的互動邏輯
	/// </summary>
	public partial class XoverFilter : UserControl, INotifyPropertyChanged
	{
		public int xOverType
		{
			get { return (int)GetValue(xOverTypeProperty); }
			set { SetValue(xOverTypeProperty, value); }
		}
		/// <summary>
		/// Changing xOverType re-runs onTypeChange, which refreshes the header and bypass labels.
		/// </summary>
		private static readonly DependencyProperty xOverTypeProperty =
			DependencyProperty.Register("xOverType", typeof(int), typeof(XoverFilter),
			new FrameworkPropertyMetadata(0,
			FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onTypeChange)));

		private static void onTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			XoverFilter xof = obj as XoverFilter;
			if (xof != null)
			{
				xof.xOverType = (int)args.NewValue;
				xof.UpdateContent();
			}
		}

		public DSPcore.lib.XoverView xovData  { get; set; }

		/// <summary>
		/// Module header saved by CreateXover; it is passed back unchanged with every copy, paste,
		/// save or load tool request.
		/// </summary>
		private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);

		/// <summary>
		/// Drives the bypass label in UpdateContent; it is reloaded from xovData on refresh and set
		/// on each bypass toggle.
		/// </summary>
		private kBYPASS isBypass;
		public EQbandDSP XoverParam;
		/// <summary>
		/// Copied into xovData before each refresh, so assign it before calling GetDSPdata or
		/// UpdateDSPdata; it starts empty.
		/// </summary>
		public int[] chLink = new int[]{};
		/// <summary>
		/// Frequency table that GetIndex searches when a value is typed in by hand.
		/// </summary>
		double[]  Dtable = DSPcore.lib.FFTConstaint.FreqTable;
		public event PropertyChangedEventHandler PropertyChanged;
		//property update content
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public event ToolsCommand evnTools;

		public delegate void XoverChange(kStruct.EQ_CMD cmd);
		public event XoverChange evnXover;

		public delegate void XoverDataChange(kStruct.EQ_CMD cmd,DataStruct.tag_crossover data);
		public event XoverDataChange evnXoverChange;


		public delegate void ValueChangedEventHandler(int type);
		public event ValueChangedEventHandler evnBypass;
		public event ValueChangedEventHandler evnTypeChange;
		public event ValueChangedEventHandler evnEQfreqChange;

		public string bHeaderContent { get; set; } = "HPF";
		public string bBypassContent { get; set; } = "ON";

		/// <summary>
		/// Starts true, so nothing the constructor does to the combo box is forwarded.
		/// </summary>
		private bool RESupdate = true;
		private string bON  = "ON";
		private string bOFF  = "OFF";

		private string bLPFheader = "LPF";
		private string bHPFheader = "HPF";
		public XoverFilter()
		{
			InitializeComponent();
			//boundary specify
			knbFreq.MaxValue = FFTConstaint.FreqTable.Length - 1;
			for (int i = 0; i < EQconstaint.XoverType.Length; i++)
			{
				cboType.Items.Add(EQconstaint.XoverType[i]);
			}
			cboType.SelectedIndex = 0;
		}

		/// <summary>
		/// BYPASS_OFF shows the OFF text and any other state shows ON; xOverType 1 gets the LPF
		/// header and any other value gets HPF. Raising both names lets bindings to these plain
		/// properties pick up the new text.
		/// </summary>
		private void UpdateContent()
		{
			if (isBypass == kBYPASS.BYPASS_OFF)
			{
				bBypassContent = bOFF;
			}
			else
			{
				bBypassContent = bON;
			}

			if (xOverType == 1)
			{
				bHeaderContent = bLPFheader;
			}
			else
			{
				bHeaderContent = bHPFheader;
			}

			OnPropertyChanged("bHeaderContent");
			OnPropertyChanged("bBypassContent");
		}

		/// <summary>
		/// Order matters: XoverParam must exist before GetDSPdata, because UpdateEQband writes into
		/// it. DataContext is set to this control so the XAML bindings resolve.
		/// </summary>
		public void CreateXover(kStruct.tag_module_header hdr)
		{
			//save header, use to update dsp parameter
			modData = hdr;
			XoverParam = new EQbandDSP();
			// The view's second argument is xOverType plus 8, so HPF passes 8 and LPF passes 9.
			xovData = new DSPcore.lib.XoverView(modData,(byte)(xOverType + 8));

			DataContext = this;
			GetDSPdata();

			//theme
			Resources.Clear();
			Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);

		}

		/// <summary>
		/// The theme must be merged before FindResource runs, or the lookups fail. A resource that
		/// is not a string yields null text.
		/// </summary>
		public void ThemeChange()
		{
			//theme
			Resources.Clear();
			Resources.MergedDictionaries.Add(Themes.ThemeControl.CurrentTheme);

			//finditem content
			bON = FindResource("eqON") as string;
			bOFF = FindResource("eqOFF") as string;

			bLPFheader = FindResource("xovLPFheader") as string;
			bHPFheader = FindResource("xovHPFheader") as string;

			UpdateContent();
		}
		/// <summary>
		/// Takes xovData's current values through XoverParam onto the controls and labels.
		/// </summary>
		public void GetDSPdata()
		{
			//update active channel
			xovData.chLink = chLink;
			xovData.UpdateContext();
			isBypass =  xovData.xovBypass;
			UpdateEQband();
			UpdateBand();
			UpdateContent();

		}
		/// <summary>
		/// Runs the same refresh sequence as GetDSPdata; hdr is not read.
		/// </summary>
		public void UpdateDSPdata(kStruct.tag_module_header hdr)
		{
			xovData.chLink = chLink;

			// Refreshes xovData before its values are copied into isBypass and XoverParam.
			xovData.UpdateContext();
			isBypass =  xovData.xovBypass;

			UpdateEQband();
			UpdateBand();
			UpdateContent();

		}

		/// <summary>
		/// Copies the frequency, type and bypass for this stage from xovData into XoverParam.
		/// </summary>
		private void UpdateEQband()
		{
			if (xOverType == 0)
			{//HPF
				XoverParam.Freq_DSP = xovData.HPFfreq;
				XoverParam.Xover_Type_DSP = xovData.HPFtype;
				XoverParam.Bypass_DSP = xovData.HPFbypass;
			}
			else
			{//LPF
				XoverParam.Freq_DSP = xovData.LPFfreq;
				XoverParam.Xover_Type_DSP = xovData.LPFtype;
				XoverParam.Bypass_DSP = xovData.LPFbypass;
			}

		}
		/// <summary>
		/// Setting SelectedIndex here would otherwise make cboType_SelectionChanged write the type
		/// back and raise events.
		/// </summary>
		public void UpdateBand()
		{
			RESupdate = true;

			knbFreq.Value = XoverParam.param.FreqIndex;

			cboType.SelectedIndex = XoverParam.Xover_Type_DSP;
			
			xovData.UpdateContext();

			displayTxt(XoverParam.param.FreqIndex);
			RESupdate = false;
		}
		/// <summary>
		/// The inner UpdateBand already clears RESupdate before it returns.
		/// </summary>
		public void UpdateBand(EQbandParam reciveData)
		{
			RESupdate = true;
			XoverParam.param = reciveData;
			UpdateBand();
			RESupdate = false;
		}
		/// <summary>
		/// Snaps XoverParam to the given index and shows it without notifying anyone.
		/// </summary>
		public void UpdateFreq(int index)
		{
			RESupdate = true;
			XoverParam.SetFind(index);
			knbFreq.Value = index;
			displayTxt(XoverParam.param.FreqIndex);

			RESupdate = false;
		}
		private void CboType_DropDownClosed(object sender, EventArgs e)
		{

		}

		private void cboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// This is skipped while code fills the controls; only a user's selection goes on.
			if(RESupdate) return;

			//modify parameter
			XoverParam.param.TypeIndex = (byte)cboType.SelectedIndex;

			if (evnTypeChange != null)
			{
				evnTypeChange.Invoke(xOverType); 
			}

			//only update this Xover
			if (evnXover != null)
			{
				// The new type is written into xovData before the event is raised, so the owner
				// reads the updated slot.
				if (xOverType == 0)
				{
					xovData.HPFtype = (byte)cboType.SelectedIndex;
					evnXover.Invoke(kStruct.EQ_CMD.HPFTYPE);
				}
				else
				{
					xovData.LPFtype = (byte)cboType.SelectedIndex;
					evnXover.Invoke(kStruct.EQ_CMD.LPFTYPE);

				}
			}

		}

		private void displayTxt(double value)
		{

			// The text shows the frequency held in XoverParam.param; the argument is not used. For
			// example, 1500 is shown as "1.5K".
			var num = XoverParam.param.Freq;

			txtFreq.Text = KiloFormat(num);
		}

		private void cmdBypass_Click(object sender, RoutedEventArgs e)
		{
			// XoverParam is reloaded from xovData first, so the toggle starts from the stored
			// state. The result is stored in xovData as 0 for off and 1 for on.
			UpdateEQband();
			XoverParam.Fbypass = XoverParam.Fbypass == kBYPASS.BYPASS_OFF ? kBYPASS.BYPASS_ON : kBYPASS.BYPASS_OFF;
			isBypass = XoverParam.Fbypass;

			if (xOverType == 0)
			{
				if (XoverParam.Fbypass == kBYPASS.BYPASS_OFF)
				{
					xovData.HPFbypass = 0;
				}
				else
				{
					xovData.HPFbypass = 1;
				}
			}
			else
			{
				if (XoverParam.Fbypass == kBYPASS.BYPASS_OFF)
				{
					xovData.LPFbypass = 0;
				}
				else
				{
					xovData.LPFbypass = 1;
				}
			}
			if (evnBypass != null)
			{
				evnBypass.Invoke(xOverType);
			}

			//only update this Xover
			if (evnXover != null)
			{
				if (xOverType == 0)
				{
					evnXover.Invoke(kStruct.EQ_CMD.HPFBYPASS);
				}
				else
				{
					evnXover.Invoke(kStruct.EQ_CMD.LPFBYPASS);

				}
			}
			// This refreshes the button text after the toggle.
			UpdateContent();

		}

		private void knbFreq_evnValueChange(int DID, double Value)
		{
			// The index is read from the knob itself rather than from the event arguments.
			XoverParam.SetFind((int)knbFreq.Value);
			displayTxt(XoverParam.param.FreqIndex);
			if (evnEQfreqChange != null)
			{
				evnEQfreqChange.Invoke(xOverType);
			}

			//only update this Xover
			SendFreq();

		}
		/// <summary>
		/// Shows the frequency on the knob and in the text box. xovData is only updated when
		/// evnXover has a subscriber; the slot is written before the event so the owner reads the
		/// new value.
		/// </summary>
		private void SendFreq()
		{
			UpdateFreq(XoverParam.param.FreqIndex);
			if (evnXover != null)
			{
				if (xOverType == 0)
				{
					xovData.HPFfreq = XoverParam.Freq_DSP;
					evnXover.Invoke(kStruct.EQ_CMD.HPFFREQ);
				}
				else
				{
					xovData.LPFfreq = XoverParam.Freq_DSP;
					evnXover.Invoke(kStruct.EQ_CMD.LPFFREQ);

				}
			}
		}

		/// <summary>
		/// Examples: 1500 gives "1.5K", 12345 gives "12.3K" and 250000 gives "250K"; a value below
		/// 1000, such as 800, is printed as is.
		/// </summary>
		public static string KiloFormat(double num)
		{
			if (num >= 100000000)
				return (num / 1000000D).ToString("#,0M");

			if (num >= 10000000)
				return (num / 1000000D).ToString("0.#") + "M";

			if (num >= 100000)
				return (num / 1000D).ToString("#,0K");

			if (num >= 10000)
				return (num / 1000D).ToString("0.#") + "K";

			if (num >= 1000)
				return (num / 1000D).ToString() + "K";


			return num.ToString();
		}

		/// <summary>
		/// Selects all of the box's text so the next keystrokes replace it.
		/// </summary>
		void SelectAddress(object sender, RoutedEventArgs e)
		{
			TextBox tb = sender as TextBox;
			if (tb != null)
				tb.SelectAll();
		}
		//number validation for text box
		private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
		{
			// Typed input is rejected if it holds any character other than digits, '.' or '-'.
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
			e.Handled = regex.IsMatch(e.Text);
		}

		//ignore mouse event
		private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
		{
			// The first click on an unfocused box only focuses it, so the click does not place the
			// caret.
			TextBox tb = sender as TextBox;

			if (tb != null)
			{
				if (!tb.IsKeyboardFocusWithin)
				{
					e.Handled = true;
					tb.Focus();
				}
			}
		}

		/// <summary>
		/// Returns the first index whose table frequency is at or above the target. If no entry
		/// reaches it, the last index is returned, so the result stays within the knob's range.
		/// </summary>
		private int GetIndex(double Sindex)
		{
			int result = Dtable.Length - 1;

			for (int i = 0; i < Dtable.Length; i++)
			{
				if (Dtable[i] >= Sindex)
				{
					result = i;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Only Enter commits the typed frequency; until then, LostFocus throws away the edit.
		/// </summary>
		private void txtFreq_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter) return;

			e.Handled = true;

			string[] strArr = null;

			strArr = txtFreq.Text.Split('-');

			// Only the text after the last '-' is parsed, using the invariant culture. If parsing
			// fails, nothing changes.
			if (!double.TryParse(strArr[strArr.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double swtFreq)) return;
			//"-" symbol gives a negative value, --> eg:-20000
			if (strArr.Length>1) swtFreq -= swtFreq * 2;

			// For example, if 1234 is typed, the nearest table entry at or above 1234 becomes the
			// new index.
			XoverParam.SetFind(GetIndex(swtFreq));

			displayTxt(XoverParam.param.FreqIndex);
			if (evnEQfreqChange != null)
			{
				evnEQfreqChange.Invoke(xOverType);
			}

			SendFreq();

			// Raised after SendFreq, so XoverData already holds the new frequency when evnXover
			// has a subscriber.
			if (evnXoverChange != null)
			{
				if (xOverType == 0)
				{
					evnXoverChange.Invoke(kStruct.EQ_CMD.HPFFREQ, xovData.XoverData);
				}
				else
				{
					evnXoverChange.Invoke(kStruct.EQ_CMD.LPFFREQ, xovData.XoverData);
				}
			}
		}

		/// <summary>
		/// The Up and Down arrow keys move the index one step and push the change through SendFreq.
		/// </summary>
		private void txtFreq_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				XoverParam.INC(EQcmdType.FreqIndex);
				if (evnEQfreqChange != null)
				{
					evnEQfreqChange.Invoke(xOverType);
				}

				SendFreq();
			}
			else if (e.Key == Key.Down)
			{
				XoverParam.DEC(EQcmdType.FreqIndex);
				if (evnEQfreqChange != null)
				{
					evnEQfreqChange.Invoke(xOverType);
				}

				SendFreq();
			}
		}

		/// <summary>
		/// This replaces any unsubmitted typing with the current frequency.
		/// </summary>
		private void txtFreq_LostFocus(object sender, RoutedEventArgs e)
		{

			displayTxt(XoverParam.param.FreqIndex);
		}

		/// <summary>
		/// Each wheel notch up or down moves one index step; a delta of zero does nothing.
		/// </summary>
		private void txtFreq_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta > 0)
			{
				//frequency up
				XoverParam.INC(EQcmdType.FreqIndex);


				if (evnEQfreqChange != null)
				{
					evnEQfreqChange.Invoke(xOverType);
				}

				SendFreq();

			}
			else if (e.Delta < 0)
			{
				//frequency down
				XoverParam.DEC(EQcmdType.FreqIndex);

				if (evnEQfreqChange != null)
				{
					evnEQfreqChange.Invoke(xOverType);
				}

				SendFreq();


			}

		}

		/// <summary>
		/// Copy, paste, save and load all map xOverType 1 to LPF and anything else to HPF. They
		/// then hand the request to the owner with the saved module header.
		/// </summary>
		private void cmdCopy_Click(object sender, RoutedEventArgs e)
		{
			kStruct.MODULE_TYPE mType;

			if (xOverType == 1){//lpf
				mType = kStruct.MODULE_TYPE.LPF;
			}
			else{//hpf
				mType =kStruct.MODULE_TYPE.HPF;
			}

			//output event to the owner, call external function together
			if (evnTools != null){
				evnTools(modData, mType, kCOMMAND.EQ_COPY);
			}

		}

		private void cmdPaste_Click(object sender, RoutedEventArgs e)
		{

			kStruct.MODULE_TYPE mType;

			if (xOverType == 1)
			{//lpf
				mType = kStruct.MODULE_TYPE.LPF;
			}
			else
			{//hpf
				mType = kStruct.MODULE_TYPE.HPF;
			}

			//output event to the owner, call external function together
			if (evnTools != null)
			{
				evnTools.Invoke(modData, mType, kCOMMAND.EQ_PASTE);
			}
		}

		private void cmdSave_Click(object sender, RoutedEventArgs e)
		{
			kStruct.MODULE_TYPE mType;

			if (xOverType == 1)
			{//lpf
				mType = kStruct.MODULE_TYPE.LPF;
			}
			else
			{//hpf
				mType = kStruct.MODULE_TYPE.HPF;
			}

			//output event to the owner, call external function together
			if (evnTools != null)
			{
				evnTools.Invoke(modData, mType, kCOMMAND.EQ_SAVE);
			}
		}

		private void cmdLoad_Click(object sender, RoutedEventArgs e)
		{
			kStruct.MODULE_TYPE mType;

			if (xOverType == 1)
			{//lpf
				mType = kStruct.MODULE_TYPE.LPF;
			}
			else
			{//hpf
				mType = kStruct.MODULE_TYPE.HPF;
			}

			//output event to the owner, call external function together
			if (evnTools != null){
				evnTools.Invoke(modData, mType, kCOMMAND.EQ_LOAD);
			}

		}

		public bool bShowPaste { get; set; }
		/// <summary>
		/// Paste is enabled only when the held parameter set has its enable flag set for this
		/// stage's kind.
		/// </summary>
		private void cm_Opened(object sender, RoutedEventArgs e)
		{
			if (xOverType == 1)
			{
				bShowPaste = ManageDSP.tmp_DSP_Param.LPF_enable;
			}
			else
			{
				bShowPaste = ManageDSP.tmp_DSP_Param.HPF_enable;
			}

			mniPaste.IsEnabled = bShowPaste;

		}

	}
}
