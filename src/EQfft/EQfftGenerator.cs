using System;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.EQfft
{
	/// <summary>
	/// Computes the response an EQdrawer shows: the sum in dB of the EQ bands 0 to bandNumber-1
	/// (TypeIndex an EQconstaint.EQType index) and of the crossover sides 31 HPF and 32 LPF
	/// (TypeIndex an EQconstaint.XoverType index) it was given. A bypassed band adds nothing.
	/// </summary>
	public class EQfftGenerator
	{
		private readonly int bands;
		private readonly EQbandParam[] param;

		public EQfftGenerator(int bandNumber)
		{
			bands = bandNumber;
			param = new EQbandParam[Math.Max(bandNumber, (int)tag_OutXover.XOVER_2P4_FREQUENCY + 1)];
		}

		/// <summary>
		/// Keeps a copy of the band's values and shows its handle on drawer.
		/// </summary>
		public void setEQParam(EQbandParam bandParam, int band, EQdrawer drawer)
		{
			param[band] = TConvert.Clone(bandParam);
			drawer.SetHandle(band, param[band]);
		}

		/// <summary>
		/// Hands drawer the response of the bands kept; the caller then redraws it.
		/// </summary>
		public void setFFTAdapter(EQdrawer drawer)
		{
			double[] db = new double[EQdrawer.CurveFreq.Length];
			for (int i = 0; i < db.Length; i++)
			{
				double f = EQdrawer.CurveFreq[i];
				for (int b = 0; b < param.Length; b++)
				{
					EQbandParam p = param[b];
					if (p == null || p.Bypass == kBYPASS.BYPASS_ON)
					{
						continue;
					}
					if (b == (int)tag_OutXover.XOVER_2P2_FREQUENCY || b == (int)tag_OutXover.XOVER_2P4_FREQUENCY)
					{
						db[i] += FilterMath.XoverDb(b == (int)tag_OutXover.XOVER_2P2_FREQUENCY, p.TypeIndex, p.Freq, f);
					}
					else if (b < bands)
					{
						db[i] += FilterMath.EQbandDb(p.TypeIndex, p.Freq, p.Gain, p.Q, f);
					}
				}
			}
			drawer.SetCurve(db);
		}
	}
}
