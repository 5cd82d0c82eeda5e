using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.EQfft;
using DSP.Controls.Knob;
using DSP.Controls.Themes;
using DSPcore.lib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.EQ
{
	/// <summary>
	/// The parametric EQ of a channel: a response graph and a column of knobs per band (the
	/// model's Input_EQ or Output_EQ bands, at most EQconstaint.BandNum) with type (when
	/// TypeFilter), frequency, gain, Q and on/off; with HPF and LPF also a column per crossover
	/// side of the output (bands 31 and 32: frequency, type, on/off). Dragging a handle on the
	/// graph moves a band's frequency and gain or a side's frequency, the wheel a band's Q.
	/// An edit is written to the channel and its linked channels in the device or group store,
	/// then EvnChangeEQvalue tells the owner, which sends it; a crossover frequency or type also
	/// raises evnChangeXoverValue, a side switched in or out evnChangeEQlink (EQ_CMD XOVER_*).
	/// The whole EQ switched on or off comes as EQ_ALL.
	/// </summary>
	public partial class ChannelEQknob8 : ChannelEQbase
	{
		#region PROPERTY
		public delegate void EQvalueChange(int band, EQ_CMD paraChange);
		public event EQvalueChange EvnChangeEQvalue;
		public event EQvalueChange evnChangeXoverValue;
		public event EQvalueChange evnChangeEQlink;

		/// <summary>
		/// Set before CreateEQ.
		/// </summary>
		public bool HPF { get; set; }
		public bool LPF { get; set; }
		public bool TypeFilter { get; set; }

		private int bandNum;
		private bool RESupdate;
		private EQfftGenerator fftGen;
		private Column[] colBand = new Column[0];
		private Column colHPF;
		private Column colLPF;

		/// <summary>
		/// The controls of a band or a crossover side; a side has no gain and no Q.
		/// </summary>
		private class Column
		{
			public ComboBox cboType = new ComboBox();
			public KnobDrawer knbFreq = new KnobDrawer();
			public TextBlock txtFreq = new TextBlock();
			public KnobDrawer knbGain;
			public TextBlock txtGain;
			public KnobDrawer knbQ;
			public TextBlock txtQ;
			public Button cmdOn = new Button();
		}
		#endregion

		public ChannelEQknob8()
		{
			InitializeComponent();
		}

		protected override MODULE_TYPE ToolPart
		{
			get { return MODULE_TYPE.MOD_EQ; }
		}

		#region Store
		private tag_eq_band Band(int ch, int band)
		{
			return isInput ? ManageDSP.InputStore(moddata)[ch].EQ[band] : ManageDSP.OutputStore(moddata)[ch].EQ[band];
		}

		private byte EQbypass
		{
			get { return isInput ? ManageDSP.InputStore(moddata)[moddata.chindex].EQbypass : ManageDSP.OutputStore(moddata)[moddata.chindex].EQbypass; }
		}

		private void WriteBand(int band, EQ_CMD cmd, Action<tag_eq_band> set)
		{
			set(Band(moddata.chindex, band));
			foreach (int ch in chLink)
			{
				set(Band(ch, band));
			}
			ShowBand(band);
			Redraw();
			EvnChangeEQvalue?.Invoke(band, cmd);
		}

		private void WriteXover(int band, EQ_CMD cmd, Action<tag_crossover> set)
		{
			set(Xover(moddata.chindex));
			foreach (int ch in chLink)
			{
				set(Xover(ch));
			}
			ShowXover(band == HPFband, Xover(moddata.chindex));
			Redraw();
			EvnChangeEQvalue?.Invoke(band, cmd);
			if (cmd == EQ_CMD.XOVER_HPF_LINK || cmd == EQ_CMD.XOVER_LPF_LINK)
			{
				evnChangeEQlink?.Invoke(band, cmd);
			}
			else
			{
				evnChangeXoverValue?.Invoke(band, cmd);
			}
		}
		#endregion

		#region Build
		public void CreateEQ(tag_module_header hdr)
		{
			moddata = hdr;
			chLink = ManageDSP.GetChannelLink(hdr);
			Device_Model model = DSPdata.GETmodelData(hdr);
			bandNum = Math.Min(isInput ? model.Input_EQ : model.Output_EQ, EQconstaint.BandNum);
			fftGen = new EQfftGenerator(bandNum);
			userfft.BandNumber = bandNum;
			userfft.DrawQblock = true;
			if (HPF)
			{
				colHPF = AddColumn("HPF", HPFband);
			}
			colBand = new Column[bandNum];
			for (int b = 0; b < bandNum; b++)
			{
				colBand[b] = AddColumn((b + 1).ToString(), b);
			}
			if (LPF)
			{
				colLPF = AddColumn("LPF", LPFband);
			}
			ThemeChange();
			UpdateEQ();
		}

		private Column AddColumn(string title, int band)
		{
			bool side = band == HPFband || band == LPFband;
			Column c = new Column();
			StackPanel stk = new StackPanel() { Margin = new Thickness(2), MinWidth = 48 };
			stk.Children.Add(new TextBlock() { Text = title, HorizontalAlignment = HorizontalAlignment.Center });
			foreach (string t in side ? EQconstaint.XoverType : EQconstaint.EQType)
			{
				c.cboType.Items.Add(t);
			}
			c.cboType.Visibility = side || TypeFilter ? Visibility.Visible : Visibility.Collapsed;
			c.cboType.SelectionChanged += (s, e) => TypeChange(band, c.cboType.SelectedIndex);
			stk.Children.Add(c.cboType);
			c.knbFreq.MaxValue = FFTConstaint.FreqTable.Length - 1;
			c.knbFreq.evnValueChange += (id, v) => FreqChange(band, (ushort)Math.Round(FFTConstaint.FreqTable[(int)v]));
			AddKnob(stk, c.knbFreq, c.txtFreq);
			if (!side)
			{
				c.knbGain = new KnobDrawer() { MinValue = EQconstaint.GainMin / 50, MaxValue = EQconstaint.GainMax / 50 };
				c.txtGain = new TextBlock();
				c.knbGain.evnValueChange += (id, v) => WriteBand(band, EQ_CMD.EQ_GAIN, d => d.gain = (short)(v * 50));
				AddKnob(stk, c.knbGain, c.txtGain);
				c.knbQ = new KnobDrawer() { MaxValue = EQconstaint.QTable.Length - 1 };
				c.txtQ = new TextBlock();
				c.knbQ.evnValueChange += (id, v) => WriteBand(band, EQ_CMD.EQ_Q, d => d.q = (ushort)Math.Round(EQconstaint.QTable[(int)v] * 100));
				AddKnob(stk, c.knbQ, c.txtQ);
			}
			c.cmdOn.Click += (s, e) => OnClick(band);
			stk.Children.Add(c.cmdOn);
			stkBand.Children.Add(stk);
			return c;
		}

		private static void AddKnob(StackPanel stk, KnobDrawer knb, TextBlock txt)
		{
			txt.HorizontalAlignment = HorizontalAlignment.Center;
			stk.Children.Add(knb);
			stk.Children.Add(txt);
		}
		#endregion

		#region Edits
		private void FreqChange(int band, ushort freq)
		{
			if (band == HPFband)
			{
				WriteXover(band, EQ_CMD.XOVER_HPF_FREQ, x => x.HPFfreq = freq);
			}
			else if (band == LPFband)
			{
				WriteXover(band, EQ_CMD.XOVER_LPF_FREQ, x => x.LPFfreq = freq);
			}
			else
			{
				WriteBand(band, EQ_CMD.EQ_FREQ, d => d.freq = freq);
			}
		}

		private void TypeChange(int band, int index)
		{
			// Showing stored values selects too; only a choice of the user is written.
			if (RESupdate || index < 0)
			{
				return;
			}
			byte t = (byte)index;
			if (band == HPFband)
			{
				WriteXover(band, EQ_CMD.XOVER_HPF_TF, x => x.HPFtype = t);
			}
			else if (band == LPFband)
			{
				WriteXover(band, EQ_CMD.XOVER_LPF_TF, x => x.LPFtype = t);
			}
			else
			{
				WriteBand(band, EQ_CMD.EQ_TYPE, d => d.type = t);
			}
		}

		/// <summary>
		/// Switches the band or side: a bypass of 1 turns into 0 and any other into 1.
		/// </summary>
		private void OnClick(int band)
		{
			tag_crossover x = Xover(moddata.chindex);
			if (band == HPFband)
			{
				byte v = (byte)(x.HPFbypass == 0 ? 1 : 0);
				WriteXover(band, EQ_CMD.XOVER_HPF_LINK, d => d.HPFbypass = v);
			}
			else if (band == LPFband)
			{
				byte v = (byte)(x.LPFbypass == 0 ? 1 : 0);
				WriteXover(band, EQ_CMD.XOVER_LPF_LINK, d => d.LPFbypass = v);
			}
			else
			{
				byte v = (byte)(Band(moddata.chindex, band).bypass == 0 ? 1 : 0);
				WriteBand(band, EQ_CMD.EQ_BYPASS, d => d.bypass = v);
			}
		}

		private void cmdBypass_Click(object sender, RoutedEventArgs e)
		{
			byte v = (byte)(EQbypass == 0 ? 1 : 0);
			foreach (int ch in Channels())
			{
				if (isInput)
				{
					ManageDSP.InputStore(moddata)[ch].EQbypass = v;
				}
				else
				{
					ManageDSP.OutputStore(moddata)[ch].EQbypass = v;
				}
			}
			ShowBypass();
			Redraw();
			EvnChangeEQvalue?.Invoke(0, EQ_CMD.EQ_ALL);
		}

		/// <summary>
		/// A drag writes only what moved, so a still pointer sends nothing.
		/// </summary>
		private void userfft_onFFTMouseMoveEvent(int freqindex, int gainindex, int qindex, int pkindex, MouseEventArgs e)
		{
			if (pkindex == HPFband || pkindex == LPFband)
			{
				tag_crossover x = Xover(moddata.chindex);
				if (freqindex != -101 && freqindex != (pkindex == HPFband ? x.HPFfreq : x.LPFfreq))
				{
					FreqChange(pkindex, (ushort)freqindex);
				}
				return;
			}
			tag_eq_band d = Band(moddata.chindex, pkindex);
			if (freqindex != -101 && freqindex != d.freq)
			{
				FreqChange(pkindex, (ushort)freqindex);
			}
			if (gainindex != -101 && gainindex != d.gain)
			{
				WriteBand(pkindex, EQ_CMD.EQ_GAIN, b => b.gain = (short)gainindex);
			}
			if (qindex >= 0)
			{
				WriteBand(pkindex, EQ_CMD.EQ_Q, b => b.q = (ushort)Math.Round(EQconstaint.QTable[qindex] * 100));
			}
		}
		#endregion

		#region Show
		public void ThemeChange()
		{
			Resources.MergedDictionaries.Clear();
			Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
		}

		public override void UpdateEQ()
		{
			for (int b = 0; b < bandNum; b++)
			{
				ShowBand(b);
			}
			ShowXover(true, colHPF == null ? null : Xover(moddata.chindex));
			ShowXover(false, colLPF == null ? null : Xover(moddata.chindex));
			ShowBypass();
			Redraw();
		}

		/// <summary>
		/// One band (or crossover side 31, 32) and the whole EQ's switch.
		/// </summary>
		public void UpdateEQ(int band)
		{
			if (band >= 0 && band < bandNum)
			{
				ShowBand(band);
			}
			else if ((band == HPFband && colHPF != null) || (band == LPFband && colLPF != null))
			{
				ShowXover(band == HPFband, Xover(moddata.chindex));
			}
			ShowBypass();
			Redraw();
		}

		public void UpdateBypass()
		{
			ShowBypass();
			Redraw();
		}

		/// <summary>
		/// A crossover panel changed a side (cmd HPF... or LPF...): data is the stored crossover.
		/// </summary>
		public void SetXover(EQ_CMD cmd, tag_crossover data)
		{
			ShowXover(IsHPF(cmd), data);
			Redraw();
		}

		public void SetXover(EQ_CMD cmd)
		{
			if ((IsHPF(cmd) ? colHPF : colLPF) != null)
			{
				ShowXover(IsHPF(cmd), Xover(moddata.chindex));
			}
			Redraw();
		}

		private static bool IsHPF(EQ_CMD cmd)
		{
			return cmd == EQ_CMD.HPFFREQ || cmd == EQ_CMD.HPFTYPE || cmd == EQ_CMD.HPFBYPASS;
		}

		private static string OnTag(byte bypass)
		{
			return bypass == 0 ? "eq_on_small" : "eq_off_small";
		}

		private void ShowBand(int band)
		{
			RESupdate = true;
			Column c = colBand[band];
			tag_eq_band d = Band(moddata.chindex, band);
			c.cboType.SelectedIndex = d.type < c.cboType.Items.Count ? d.type : -1;
			c.knbFreq.Value = FFTConstaint.GetIndex(d.freq);
			c.txtFreq.Text = XoverFilter.KiloFormat(d.freq);
			c.knbGain.Value = Math.Round(d.gain / 50.0);
			c.txtGain.Text = (d.gain / 100.0).ToString("0.0");
			c.knbQ.Value = EQconstaint.QIndex(d.q / 100.0);
			c.txtQ.Text = (d.q / 100.0).ToString("0.00");
			c.cmdOn.Tag = OnTag(d.bypass);
			RESupdate = false;
		}

		private void ShowXover(bool hpf, tag_crossover x)
		{
			Column c = hpf ? colHPF : colLPF;
			if (c == null || x == null)
			{
				return;
			}
			RESupdate = true;
			ushort freq = hpf ? x.HPFfreq : x.LPFfreq;
			byte type = hpf ? x.HPFtype : x.LPFtype;
			c.cboType.SelectedIndex = type < c.cboType.Items.Count ? type : -1;
			c.knbFreq.Value = FFTConstaint.GetIndex(freq);
			c.txtFreq.Text = XoverFilter.KiloFormat(freq);
			c.cmdOn.Tag = OnTag(hpf ? x.HPFbypass : x.LPFbypass);
			RESupdate = false;
		}

		private void ShowBypass()
		{
			cmdBypass.Tag = OnTag(EQbypass);
		}

		/// <summary>
		/// The graph from the store: a band off, or the whole EQ off, draws flat.
		/// </summary>
		private void Redraw()
		{
			for (int b = 0; b < bandNum; b++)
			{
				tag_eq_band d = Band(moddata.chindex, b);
				EQbandParam p = new EQbandParam() { Freq = d.freq, TypeIndex = d.type, Gain = d.gain / 100.0, Q = d.q / 100.0 };
				p.Bypass = d.bypass != 0 || EQbypass != 0 ? kBYPASS.BYPASS_ON : kBYPASS.BYPASS_OFF;
				fftGen.setEQParam(p, b, userfft);
			}
			if (colHPF != null)
			{
				fftGen.setEQParam(XoverParam(true), HPFband, userfft);
			}
			if (colLPF != null)
			{
				fftGen.setEQParam(XoverParam(false), LPFband, userfft);
			}
			fftGen.setFFTAdapter(userfft);
			userfft.Redraw();
		}
		#endregion
	}
}
