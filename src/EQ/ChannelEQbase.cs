using System.Windows;
using System.Windows.Controls;
using DSPcore.lib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.EQ
{
	/// <summary>
	/// What the parametric EQ (ChannelEQknob8) and the graphic EQ (ChannelGEQ) of a channel
	/// share: the channel's header and linked channels in the device or group store, the
	/// output's crossover sides (31 HPF, 32 LPF), and the context menu whose copy, paste, save
	/// and load of the EQ (ToolPart) the owner carries out through evnTools; after a paste or
	/// load the stored EQ is shown again.
	/// </summary>
	public abstract class ChannelEQbase : UserControl
	{
		#region PROPERTY
		public event ToolsCommand evnTools;

		protected tag_module_header moddata;
		protected int[] chLink = new int[0];
		protected const int HPFband = (int)tag_OutXover.XOVER_2P2_FREQUENCY;
		protected const int LPFband = (int)tag_OutXover.XOVER_2P4_FREQUENCY;

		/// <summary>
		/// The part the tools copy, paste, save and load: MOD_EQ or MOD_GEQ.
		/// </summary>
		protected abstract MODULE_TYPE ToolPart { get; }
		#endregion

		#region Store
		protected bool isInput
		{
			get { return moddata.IOside == IOside.Input; }
		}

		protected tag_crossover Xover(int ch)
		{
			return ManageDSP.OutputStore(moddata)[ch].xover;
		}

		/// <summary>
		/// This channel and its linked channels.
		/// </summary>
		protected int[] Channels()
		{
			int[] chs = new int[chLink.Length + 1];
			chs[0] = moddata.chindex;
			chLink.CopyTo(chs, 1);
			return chs;
		}

		/// <summary>
		/// The graph's values of this channel's HPF or LPF side.
		/// </summary>
		protected EQbandParam XoverParam(bool hpf)
		{
			tag_crossover x = Xover(moddata.chindex);
			if (hpf)
			{
				return new EQbandParam() { Freq = x.HPFfreq, TypeIndex = x.HPFtype, Bypass = (kBYPASS)x.HPFbypass };
			}
			return new EQbandParam() { Freq = x.LPFfreq, TypeIndex = x.LPFtype, Bypass = (kBYPASS)x.LPFbypass };
		}
		#endregion

		public void UpdateLink(int[] link)
		{
			chLink = link;
		}

		/// <summary>
		/// Shows the whole stored EQ.
		/// </summary>
		public abstract void UpdateEQ();

		#region Tools
		protected void cmdCopy_Click(object sender, RoutedEventArgs e)
		{
			evnTools?.Invoke(moddata, ToolPart, kCOMMAND.EQ_COPY);
		}

		protected void cmdPaste_Click(object sender, RoutedEventArgs e)
		{
			evnTools?.Invoke(moddata, ToolPart, kCOMMAND.EQ_PASTE);
			UpdateEQ();
		}

		protected void cmdSave_Click(object sender, RoutedEventArgs e)
		{
			evnTools?.Invoke(moddata, ToolPart, kCOMMAND.EQ_SAVE);
		}

		protected void cmdLoad_Click(object sender, RoutedEventArgs e)
		{
			evnTools?.Invoke(moddata, ToolPart, kCOMMAND.EQ_LOAD);
			UpdateEQ();
		}
		#endregion
	}
}
