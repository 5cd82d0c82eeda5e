/*
 * Editor-side views of one channel's stored DSP settings, each keyed by a tag_module_header that
 * names the device, group, side and channel. Reads go to the arrays held by ManageDSP, ManageGroup
 * and DSPdata, with group storage used when the header carries a group wherever a class picks the
 * store itself. Crossover, dynamics, gain and most port setters write the channel and then the
 * channels in chLink. Dynamics, port, mute, matrix and source changes go to a ManageDSP call at
 * once, while crossover and gain changes wait for their owner to send. Values are converted
 * between device units (1/100 dB, tenths of ratio, table indexes) and editor units.
 */
using System;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSPcore.lib
{
    #region Crossover and EQ band

    /// <summary>
    /// A crossover side (type 8 HPF, 9 LPF) of an output as its editor sees it. XoverData is the
    /// stored record, taken again by UpdateContext; the setters also write the linked outputs.
    /// The owner sends with ManageDSP.OUTPUT_XOVER.
    /// </summary>
    public class XoverView
    {
        /// <summary>
        /// Its IOside is forced to Output in the constructor, so OutputStore is used whatever side
        /// the caller's header names.
        /// </summary>
        private tag_module_header hdr;
        private byte type;
        /// <summary>
        /// Empty until the owner fills it; SetAll writes these output indexes besides hdr.chindex.
        /// </summary>
        public int[] chLink = new int[0];
        /// <summary>
        /// Snapshot that the getters read; after a change made elsewhere they show old values until
        /// UpdateContext runs again.
        /// </summary>
        public tag_crossover XoverData;

        /// <summary>
        /// Without a type the view acts as the HPF side (8).
        /// </summary>
        public XoverView(tag_module_header hdr) : this(hdr, 8)
        {
        }

        public XoverView(tag_module_header hdr, byte type)
        {
            this.hdr = hdr;
            this.hdr.IOside = IOside.Output;
            this.type = type;
            UpdateContext();
        }

        public void UpdateContext()
        {
            XoverData = ManageDSP.OutputStore(hdr)[hdr.chindex].xover;
        }

        /// <summary>
        /// Refreshing first makes set act on the record now in the store for hdr.chindex, not an
        /// older one; the linked outputs are looked up in the same store.
        /// </summary>
        private void SetAll(Action<tag_crossover> set)
        {
            UpdateContext();
            set(XoverData);
            tag_OutputData[] st = ManageDSP.OutputStore(hdr);
            foreach (int ch in chLink)
            {
                set(st[ch].xover);
            }
        }

        public kBYPASS xovBypass
        {
            // Only type 9 reads the LPF bypass; 8 and any other value read the HPF bypass.
            get { return (kBYPASS)(type == 9 ? XoverData.LPFbypass : XoverData.HPFbypass); }
        }

        /// <summary>
        /// These setters go through SetAll and send nothing.
        /// </summary>
        public ushort HPFfreq { get { return XoverData.HPFfreq; } set { SetAll(x => x.HPFfreq = value); } }
        public ushort LPFfreq { get { return XoverData.LPFfreq; } set { SetAll(x => x.LPFfreq = value); } }
        public byte HPFtype { get { return XoverData.HPFtype; } set { SetAll(x => x.HPFtype = value); } }
        public byte LPFtype { get { return XoverData.LPFtype; } set { SetAll(x => x.LPFtype = value); } }
        public byte HPFbypass { get { return XoverData.HPFbypass; } set { SetAll(x => x.HPFbypass = value); } }
        public byte LPFbypass { get { return XoverData.LPFbypass; } set { SetAll(x => x.LPFbypass = value); } }
    }

    /// <summary>
    /// A filter's frequency as an index of FFTConstaint.FreqTable and in Hz, and its type; for an
    /// EQ band also its gain in dB and its Q. Bypass BYPASS_ON leaves the filter out of a drawn
    /// response.
    /// </summary>
    public class EQbandParam
    {
        /// <summary>
        /// Index into FreqTable; after Freq_DSP is set, Freq need not equal the table entry at this
        /// index.
        /// </summary>
        public byte FreqIndex;
        public byte TypeIndex;
        /// <summary>
        /// Starts at the first table entry, with Q at 1, so an untouched band has a valid
        /// frequency.
        /// </summary>
        public double Freq = FFTConstaint.FreqTable[0];
        public double Gain;
        public double Q = 1;
        public kBYPASS Bypass;
    }

    /// <summary>
    /// A filter band between its device values (Hz, type, bypass byte) and the editor's grid.
    /// </summary>
    public class EQbandDSP
    {
        public EQbandParam param = new EQbandParam();

        public kBYPASS Fbypass
        {
            get { return param.Bypass; }
            set { param.Bypass = value; }
        }

        public ushort Freq_DSP
        {
            // Rounded to whole Hz for the device: 1000.4 gives 1000.
            get { return (ushort)Math.Round(param.Freq); }
            // The exact Hz is kept while the index comes from GetIndex, so a value between table
            // entries stays unsnapped until SetFind runs.
            set { param.FreqIndex = (byte)FFTConstaint.GetIndex(value); param.Freq = value; }
        }

        public byte Xover_Type_DSP
        {
            get { return param.TypeIndex; }
            set { param.TypeIndex = value; }
        }

        public byte Bypass_DSP
        {
            get { return (byte)Fbypass; }
            set { Fbypass = (kBYPASS)value; }
        }

        /// <summary>
        /// Clamps the index into the table and snaps Freq to that entry; at the last entry INC
        /// leaves index and Freq unchanged, and at 0 DEC stays at 0.
        /// </summary>
        public void SetFind(int freqIndex)
        {
            param.FreqIndex = (byte)Math.Max(0, Math.Min(FFTConstaint.FreqTable.Length - 1, freqIndex));
            param.Freq = FFTConstaint.FreqTable[param.FreqIndex];
        }

        /// <summary>
        /// Moves one table entry up through SetFind's clamp.
        /// </summary>
        public void INC(EQcmdType cmd)
        {
            SetFind(param.FreqIndex + 1);
        }

        public void DEC(EQcmdType cmd)
        {
            SetFind(param.FreqIndex - 1);
        }
    }

    #endregion

    #region Dynamics

    /// <summary>
    /// An output's RMS or peak dynamics block. The values are read by UpdateData; each setter
    /// writes the channel and its linked channels and sends.
    /// </summary>
    public class Limiter_EXP_DATA
    {
        /// <summary>
        /// Its GroupID picks group or device storage; IOside is forced to Output.
        /// </summary>
        private tag_module_header hdr;
        private LimiterType limType;
        /// <summary>
        /// Working record shown by the getters; without a header it stays a new default record.
        /// </summary>
        private tag_dynamic data = new tag_dynamic();

        public Limiter_EXP_DATA()
        {
        }

        public Limiter_EXP_DATA(tag_module_header hdr, LimiterType type)
        {
            this.hdr = hdr;
            this.hdr.IOside = IOside.Output;
            limType = type;
            UpdateData();
        }

        /// <summary>
        /// GroupID above 0 selects the group's arrays in ManageGroup, else the device's detail
        /// arrays; limType picks RMS or peak in either case.
        /// </summary>
        private tag_dynamic[] Store
        {
            get
            {
                if (hdr.GroupID > 0)
                {
                    return limType == LimiterType.RMS ? ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS : ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak;
                }
                return limType == LimiterType.RMS ? DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS : DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak;
            }
        }

        public int[] chLink
        {
            get { return ManageDSP.GetChannelLink(hdr); }
        }

        public void UpdateData()
        {
            // A missing store or a channel past its end leaves data as it was.
            if (Store != null && hdr.chindex < Store.Length)
            {
                // data is filled from TConvert.Clone of the stored record rather than from the
                // record itself.
                data = TConvert.Clone(Store[hdr.chindex]);
            }
        }

        /// <summary>
        /// data is written first, so the getters show the new value even when the store is missing;
        /// in that case nothing else is written and nothing is sent.
        /// </summary>
        private void Set(Action<tag_dynamic> set)
        {
            set(data);
            if (Store == null || hdr.chindex >= Store.Length)
            {
                return;
            }
            set(Store[hdr.chindex]);
            // The link list comes from ManageDSP.GetChannelLink on each access.
            foreach (int ch in chLink)
            {
                set(Store[ch]);
            }
            // One send covers the whole change and comes after the channel and all linked ones are
            // written.
            ManageDSP.OUTPUT_DYNAMIC(hdr, limType);
        }

        public short Threshold { get { return data.threshold; } set { Set(d => d.threshold = value); } }
        /// <summary>
        /// Stored in tenths: ratio 25 reads 2.5, and 2.5 is written back as 25.
        /// </summary>
        public double UserRatio { get { return data.ratio / 10.0; } set { Set(d => d.ratio = (ushort)Math.Round(value * 10)); } }
        public ushort attack { get { return data.attack; } set { Set(d => d.attack = value); } }
        public ushort hold { get { return data.hold; } set { Set(d => d.hold = value); } }
        public ushort release { get { return data.release; } set { Set(d => d.release = value); } }
        public ushort knee { get { return data.knee; } set { Set(d => d.knee = value); } }
        public kBYPASS bypass { get { return (kBYPASS)data.bypass; } set { Set(d => d.bypass = (byte)value); } }
        public byte type { get { return data.type; } set { Set(d => d.type = value); } }

        public DynamicsType dynamicType
        {
            get { return (DynamicsType)data.type; }
        }

        public void INC(DynamicsCMD cmd)
        {
            Step(cmd, 1);
        }

        public void DEC(DynamicsCMD cmd)
        {
            Step(cmd, -1);
        }

        /// <summary>
        /// Threshold, attack, hold and release move one stored unit per step, and ratio moves 0.1,
        /// each clamped to its range; any other command does nothing.
        /// </summary>
        private void Step(DynamicsCMD cmd, int dir)
        {
            switch (cmd)
            {
                case DynamicsCMD.Threshold:
                    // The sum is an int, so clamping happens before the cast back to short.
                    Threshold = (short)Math.Max(DynamicConstaint.ThreshMin, Math.Min(DynamicConstaint.ThreshMax, Threshold + dir));
                    break;
                case DynamicsCMD.Ratio:
                    // Ratio is held within 1 to 100: DEC at 1.0 stays 1.0, stored as 10.
                    UserRatio = Math.Max(1, Math.Min(100, UserRatio + dir * 0.1));
                    break;
                case DynamicsCMD.Attack:
                    attack = (ushort)Math.Max(DynamicConstaint.AttackMin, Math.Min(DynamicConstaint.AttackMax, attack + dir));
                    break;
                case DynamicsCMD.Hold:
                    hold = (ushort)Math.Max(DynamicConstaint.HoldMin, Math.Min(DynamicConstaint.HoldMax, hold + dir));
                    break;
                case DynamicsCMD.Release:
                    release = (ushort)Math.Max(DynamicConstaint.ReleaseMin, Math.Min(DynamicConstaint.ReleaseMax, release + dir));
                    break;
            }
        }
    }

    #endregion

    #region Gain, ports and routing

    /// <summary>
    /// Gain of a channel in dB; the store holds 1/100 dB. Setting it writes the channel and its
    /// linked channels; SendCurrentGain sends.
    /// </summary>
    public class tag_GainData
    {
        private tag_module_header hdr;
        /// <summary>
        /// Range in dB that the setter clamps to.
        /// </summary>
        public double MaxGain = 12;
        public double MinGain = -60;

        public tag_GainData(tag_module_header hdr)
        {
            this.hdr = hdr;
        }

        public int[] chLink
        {
            get { return ManageDSP.GetChannelLink(hdr); }
        }

        public double Gain_db
        {
            get
            {
                // Input records keep the field gain and output records Gain, both in 1/100 dB: 350
                // reads 3.5.
                short g = hdr.IOside == IOside.Input ? ManageDSP.InputStore(hdr)[hdr.chindex].gain : ManageDSP.OutputStore(hdr)[hdr.chindex].Gain;
                return g / 100.0;
            }
            set
            {
                // Clamp, then scale: 3.456 becomes 346 and reads back 3.46; 20 becomes 1200, the
                // 12 dB MaxGain.
                short g = (short)Math.Round(Math.Max(MinGain, Math.Min(MaxGain, value)) * 100);
                // Setting writes the store only; nothing is sent until SendCurrentGain.
                int[] chs = chLink;
                if (hdr.IOside == IOside.Input)
                {
                    ManageDSP.InputStore(hdr)[hdr.chindex].gain = g;
                    foreach (int ch in chs) ManageDSP.InputStore(hdr)[ch].gain = g;
                }
                else
                {
                    ManageDSP.OutputStore(hdr)[hdr.chindex].Gain = g;
                    foreach (int ch in chs) ManageDSP.OutputStore(hdr)[ch].Gain = g;
                }
            }
        }

        public string Gain_str_short
        {
            get { return Gain_db.ToString("0.0"); }
        }

        public void SendCurrentGain()
        {
            ManageDSP.GAIN_SEND(hdr);
        }

        /// <summary>
        /// The step can go past the range; the setter's clamp keeps the gain at the limit.
        /// </summary>
        public void INCgain()
        {
            Gain_db = Gain_db + dbScrollStep;
        }

        public void DECgain()
        {
            Gain_db = Gain_db - dbScrollStep;
        }
    }

    /// <summary>
    /// Gain and mute of a head-amp or output strip.
    /// </summary>
    public class HA_DATA
    {
        private tag_module_header hdr;
        public tag_GainData Gain;

        public HA_DATA(tag_module_header hdr)
        {
            // Any side other than Input is treated as Output, so the store and mute calls below
            // choose between two sides only.
            if (hdr.IOside != IOside.Input)
            {
                hdr.IOside = IOside.Output;
            }
            this.hdr = hdr;
            Gain = new tag_GainData(hdr);
        }

        private kMUTE mute;

        /// <summary>
        /// The stored state. Setting a new state mutes or unmutes the channel and its linked
        /// channels on the device.
        /// </summary>
        public kMUTE Mute
        {
            // Reads the store again on each access.
            get { UpdateData(); return mute; }
            set
            {
                // Refreshed before comparing, so a change made elsewhere is seen; setting the
                // current state sends nothing.
                UpdateData();
                // The value itself is not passed on: ManageDSP gets only the header, and mute is
                // read back afterwards so the getter shows what the store holds.
                if (value != mute)
                {
                    if (hdr.IOside == IOside.Input)
                    {
                        ManageDSP.INPUT_MUTE(hdr);
                    }
                    else
                    {
                        ManageDSP.OUTPUT_MUTE(hdr);
                    }
                }
                UpdateData();
            }
        }

        /// <summary>
        /// Tag of the mute button: "mute" while the channel plays, "un_mute" (the lit look) while
        /// it is muted, as the other mute buttons use it.
        /// </summary>
        public string MuteStyle
        {
            // Any state other than DSP_UNMUTE gives "un_mute".
            get { return Mute == kMUTE.DSP_UNMUTE ? "mute" : "un_mute"; }
        }

        public void UpdateData()
        {
            mute = (kMUTE)(hdr.IOside == IOside.Input ? ManageDSP.InputStore(hdr)[hdr.chindex].Mute : ManageDSP.OutputStore(hdr)[hdr.chindex].Mute);
        }
    }

    /// <summary>
    /// A physical port of a device. Every setter writes the port and sends it; gain, mute and
    /// phase also go to the ports linked to it.
    /// </summary>
    public class Port_DATA
    {
        private tag_module_header hdr;
        /// <summary>
        /// Filled by UpdateLink at construction; changing Link later leaves it as it was until
        /// UpdateLink is called again.
        /// </summary>
        public int[] chLink = new int[0];

        public Port_DATA(tag_module_header hdr)
        {
            this.hdr = hdr;
            UpdateLink();
        }

        /// <summary>
        /// Port arrays are always the device's, by hdr.DeviceID; any side not named below, plain
        /// Input included, uses the analog input ports.
        /// </summary>
        private tag_port[] Store
        {
            get
            {
                DSPdata.tag_Detail det = DSPdata.arrDetail[hdr.DeviceID];
                switch (hdr.IOside)
                {
                    case IOside.INPUT_DIGITAL: return det.PortInputDigital;
                    case IOside.OUTPUT_ANALOG: return det.PortOutputAnalog;
                    case IOside.OUTPUT_DIGITAL: return det.PortOutputDigital;
                    default: return det.PortInputAnalog;
                }
            }
        }

        private tag_port Port
        {
            get { return Store[hdr.chindex]; }
        }

        /// <summary>
        /// The other ports of the same side in this port's link group.
        /// </summary>
        public void UpdateLink()
        {
            System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
            tag_port[] st = Store;
            // A chindex past the end skips the loop and leaves chLink empty.
            for (int i = 0; i < st.Length && hdr.chindex < st.Length; i++)
            {
                // Link 0 means not linked; e.g. links [1,0,1,2] with chindex 0 give [2].
                if (i != hdr.chindex && st[i].Link != 0 && st[i].Link == st[hdr.chindex].Link)
                {
                    list.Add(i);
                }
            }
            chLink = list.ToArray();
        }

        /// <summary>
        /// This port is written and sent before the linked ones, and each linked port is sent with
        /// a header whose chindex names that port.
        /// </summary>
        private void Set(Action<tag_port> set, bool linked)
        {
            set(Port);
            ManageDSP.PORT_SEND(hdr);
            if (!linked)
            {
                return;
            }
            foreach (int ch in chLink)
            {
                set(Store[ch]);
                tag_module_header h = hdr;
                h.chindex = ch;
                ManageDSP.PORT_SEND(h);
            }
        }

        public double Gain_db
        {
            get { return Port.gain / 100.0; }
            // Ports range from -80 to 0 dB, stored in 1/100 dB: -6.25 becomes -625.
            set { short g = (short)Math.Round(Math.Max(-80, Math.Min(0, value)) * 100); Set(p => p.gain = g, true); }
        }

        public kMUTE Mute
        {
            get { return (kMUTE)Port.Mute; }
            set { Set(p => p.Mute = (byte)value, true); }
        }

        public kPHASE Phase
        {
            get { return (kPHASE)Port.Phase; }
            set { Set(p => p.Phase = (byte)value, true); }
        }

        public byte Link
        {
            get { return Port.Link; }
            // Link is written and sent for this port only, not for the ports it is now linked
            // with.
            set { Set(p => p.Link = value, false); }
        }

        public void INCgain()
        {
            Gain_db = Gain_db + dbScrollStep;
        }

        public void DECgain()
        {
            Gain_db = Gain_db - dbScrollStep;
        }
    }

    /// <summary>
    /// The matrix column of one output: which inputs feed it.
    /// </summary>
    public class Matrix_DATA
    {
        private tag_module_header hdr;

        public Matrix_DATA(tag_module_header hdr)
        {
            this.hdr = hdr;
        }

        /// <summary>
        /// Bit hdr.chindex of each input's SendTO mask tells whether that input feeds this output;
        /// the array has one entry per input record.
        /// </summary>
        public bool[] SendTO
        {
            get
            {
                tag_InputData[] st = ManageDSP.InputStore(hdr);
                bool[] res = new bool[st.Length];
                for (int i = 0; i < st.Length; i++)
                {
                    res[i] = TConvert.GetUBit(st[i].SendTO, (byte)hdr.chindex);
                }
                return res;
            }
        }

        /// <summary>
        /// Switches input input's feed to this output and sends it.
        /// </summary>
        public void FlipMTX(int input)
        {
            tag_InputData[] st = ManageDSP.InputStore(hdr);
            bool on = !TConvert.GetUBit(st[input].SendTO, (byte)hdr.chindex);
            // The toggled mask, the input, the output and the new state go to OUTPUT_MATRIX; this
            // method does not assign st[input].SendTO itself.
            ManageDSP.OUTPUT_MATRIX(hdr, TConvert.SetUBit(st[input].SendTO, (byte)hdr.chindex, on), input, hdr.chindex, on);
        }
    }

    /// <summary>
    /// The source of an output on models whose outputs pick one (1-based, 0 none). Setting it
    /// sends it.
    /// </summary>
    public class Device_Source_DATA
    {
        private tag_module_header hdr;

        public Device_Source_DATA(tag_module_header hdr)
        {
            this.hdr = hdr;
            this.hdr.IOside = IOside.Output;
        }

        public byte SourceSEL
        {
            get { return ManageDSP.OutputStore(hdr)[hdr.chindex].input_select; }
            // The setter does not write input_select here; the value goes only to
            // ManageDSP.INPUT_SOURCE, and the getter reads the store again.
            set { ManageDSP.INPUT_SOURCE(hdr, value); }
        }
    }

    #endregion
}
