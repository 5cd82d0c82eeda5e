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
	/// The graphic EQ of a channel: a slider per section (31 sections a third of an octave apart,
	/// EQconstaint.GEQFreq) under a response graph, and an on/off switch. With the crossover (an
	/// output) the graph also shows the HPF and LPF, whose handles can be dragged. Unlike the
	/// parametric EQ it sends its edits itself: it writes the channel and its linked channels,
	/// sends (SEND_EQ with GEQ_GAIN or GEQ_BYPASS, OUTPUT_XOVER for a side), then raises
	/// evnSectionValueChanged with the section (31 HPF, 32 LPF).
	/// </summary>
	public partial class ChannelGEQ : ChannelEQbase
	{
		#region PROPERTY
		public delegate void SectionValueChange(tag_module_header hdr, EQ_CMD cmd, int Section);
		public event SectionValueChange evnSectionValueChanged;

		private readonly bool xover;
		private readonly EQfftGenerator fftGen = new EQfftGenerator(EQconstaint.GEQFreq.Length);
		private readonly KnobSlider[] sldSection = new KnobSlider[EQconstaint.GEQFreq.Length];
		#endregion

		public ChannelGEQ(tag_module_header hdr) : this(hdr, false)
		{
		}

		public ChannelGEQ(tag_module_header hdr, bool crossover)
		{
			InitializeComponent();
			moddata = hdr;
			xover = crossover;
			chLink = ManageDSP.GetChannelLink(hdr);
			for (int i = 0; i < sldSection.Length; i++)
			{
				int section = i;
				sldSection[i] = new KnobSlider() { MinDBvalue = EQconstaint.GainMin / 100.0, MaxDBvalue = EQconstaint.GainMax / 100.0, Height = 80 };
				sldSection[i].evnValueChange += db => SectionChange(section, db);
				StackPanel stk = new StackPanel();
				stk.Children.Add(sldSection[i]);
				stk.Children.Add(new TextBlock() { Text = XoverFilter.KiloFormat(EQconstaint.GEQFreq[i]), FontSize = 8, HorizontalAlignment = HorizontalAlignment.Center });
				grdSection.Children.Add(stk);
			}
			Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
			UpdateEQ();
		}

		protected override MODULE_TYPE ToolPart
		{
			get { return MODULE_TYPE.MOD_GEQ; }
		}

		#region Store
		private short[] GEQ(int ch)
		{
			return isInput ? ManageDSP.InputStore(moddata)[ch].GEQ : ManageDSP.OutputStore(moddata)[ch].GEQ;
		}

		private byte GEQbypass
		{
			get { return isInput ? ManageDSP.InputStore(moddata)[moddata.chindex].GEQbypass : ManageDSP.OutputStore(moddata)[moddata.chindex].GEQbypass; }
		}
		#endregion

		#region Edits
		private void SectionChange(int section, double db)
		{
			short g = (short)Math.Round(db * 100);
			foreach (int ch in Channels())
			{
				GEQ(ch)[section] = g;
			}
			ManageDSP.SEND_EQ(moddata, section, EQ_CMD.GEQ_GAIN);
			Redraw();
			evnSectionValueChanged?.Invoke(moddata, EQ_CMD.GEQ_GAIN, section);
		}

		private void cmdBypass_Click(object sender, RoutedEventArgs e)
		{
			byte v = (byte)(GEQbypass == 0 ? 1 : 0);
			foreach (int ch in Channels())
			{
				if (isInput)
				{
					ManageDSP.InputStore(moddata)[ch].GEQbypass = v;
				}
				else
				{
					ManageDSP.OutputStore(moddata)[ch].GEQbypass = v;
				}
			}
			ManageDSP.SEND_EQ(moddata, 0, EQ_CMD.GEQ_BYPASS);
			ShowBypass();
			Redraw();
			evnSectionValueChanged?.Invoke(moddata, EQ_CMD.GEQ_BYPASS, 0);
		}

		/// <summary>
		/// Only the crossover sides have handles here; a drag that moves one sends it.
		/// </summary>
		private void userfft_onFFTMouseMoveEvent(int freqindex, int gainindex, int qindex, int pkindex, MouseEventArgs e)
		{
			bool hpf = pkindex == HPFband;
			tag_crossover x = Xover(moddata.chindex);
			if (freqindex == -101 || freqindex == (hpf ? x.HPFfreq : x.LPFfreq))
			{
				return;
			}
			foreach (int ch in Channels())
			{
				if (hpf)
				{
					Xover(ch).HPFfreq = (ushort)freqindex;
				}
				else
				{
					Xover(ch).LPFfreq = (ushort)freqindex;
				}
			}
			EQ_CMD cmd = hpf ? EQ_CMD.XOVER_HPF_FREQ : EQ_CMD.XOVER_LPF_FREQ;
			ManageDSP.OUTPUT_XOVER(moddata, cmd);
			Redraw();
			evnSectionValueChanged?.Invoke(moddata, cmd, pkindex);
		}
		#endregion

		#region Show
		public override void UpdateEQ()
		{
			short[] geq = GEQ(moddata.chindex);
			for (int i = 0; i < sldSection.Length; i++)
			{
				sldSection[i].dbValue = geq[i] / 100.0;
			}
			ShowBypass();
			Redraw();
		}

		/// <summary>
		/// Acts on the graphic EQ's own commands and, with the crossover, on a side's; others are
		/// the parametric EQ's.
		/// </summary>
		public void UpdateEQ(int section, EQ_CMD cmd)
		{
			if (cmd == EQ_CMD.GEQ_GAIN && section >= 0 && section < sldSection.Length)
			{
				sldSection[section].dbValue = GEQ(moddata.chindex)[section] / 100.0;
			}
			else if (cmd == EQ_CMD.GEQ_BYPASS)
			{
				ShowBypass();
			}
			else if (!xover || cmd < EQ_CMD.XOVER_HPF_LINK || cmd > EQ_CMD.XOVER_LPF_FREQ)
			{
				return;
			}
			Redraw();
		}

		public void UpdateBypass()
		{
			ShowBypass();
			Redraw();
		}

		/// <summary>
		/// A crossover panel changed a side: the graph shows it.
		/// </summary>
		public void XoverChange(EQ_CMD cmd)
		{
			if (xover)
			{
				Redraw();
			}
		}

		private void ShowBypass()
		{
			cmdBypass.Tag = GEQbypass == 0 ? "eq_on_small" : "eq_off_small";
		}

		private void Redraw()
		{
			short[] geq = GEQ(moddata.chindex);
			kBYPASS off = GEQbypass != 0 ? kBYPASS.BYPASS_ON : kBYPASS.BYPASS_OFF;
			for (int i = 0; i < geq.Length && i < EQconstaint.GEQFreq.Length; i++)
			{
				fftGen.setEQParam(new EQbandParam() { Freq = EQconstaint.GEQFreq[i], Gain = geq[i] / 100.0, Q = EQconstaint.GEQ_Q, Bypass = off }, i, userfft);
			}
			if (xover)
			{
				fftGen.setEQParam(XoverParam(true), HPFband, userfft);
				fftGen.setEQParam(XoverParam(false), LPFband, userfft);
			}
			fftGen.setFFTAdapter(userfft);
			userfft.Redraw();
		}
		#endregion
	}
}
