using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DSP.Controls.Themes;
using DSP.Controls.WindowsUI;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.CustomControl
{
    /// <summary>
    /// The FIR panel of an output strip: the stored coefficients drawn as an impulse with their
    /// count, the FIR switch, and the buttons that open the FIR window (frmFIR: import, send and
    /// bypass of a coefficient file) and the generator (frmFIRgen). Generated coefficients are
    /// fitted to the model's Output_FIR taps, stored for the channel and its linked channels and
    /// sent. The switch only raises evnBypassChange: the owner toggles and sends it.
    /// </summary>
    public partial class FIRmodule : UserControl
    {
        #region PROPERTY
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public event ctrDataChange evnDataChange;
        public delegate void BypassChange();
        public event BypassChange evnBypassChange;
        public event ToolsCommand evnTools;

        private tag_module_header moddata;
        private frmFIR winFIR;
        private frmFIRgen winGen;

        private DSPdata.tag_FIRdata FIRstore
        {
            get { return moddata.GroupID > 0 ? ManageGroup.arrFIRgroupData[moddata.GroupID] : DSPdata.arrFIRdata[moddata.DeviceID]; }
        }
        #endregion

        public FIRmodule(tag_module_header hdr)
        {
            InitializeComponent();
            moddata = hdr;
            moddata.IOside = IOside.Output;
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            UpdateData();
        }

        public void UpdateData()
        {
            float[] coef = FIRstore.OutputFIRdata[moddata.chindex].fir_coefs;
            PointCollection pts = new PointCollection(coef.Length);
            for (int n = 0; n < coef.Length; n++)
            {
                pts.Add(new Point(n, -coef[n]));
            }
            plCoef.Points = pts;
            txtTaps.Text = coef.Length.ToString() + " taps";
            UpdateBypass();
        }

        /// <summary>
        /// A FirBypass of 0 shows the switch off, as the editor's FIR button and the FIR window
        /// read it.
        /// </summary>
        public void UpdateBypass()
        {
            cmdBypass.Tag = ManageDSP.OutputStore(moddata)[moddata.chindex].FirBypass == 0 ? "eq_off_small" : "eq_on_small";
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            evnBypassChange?.Invoke();
        }

        #region FIR window
        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            if (winFIR != null)
            {
                winFIR.Activate();
                return;
            }
            winFIR = new frmFIR(moddata);
            winFIR.EvnChangevalue += winFIR_EvnChangevalue;
            winFIR.Closed += winFIR_Closed;
            winFIR.Show();
        }

        /// <summary>
        /// The window has switched and sent the FIR of chl.
        /// </summary>
        private void winFIR_EvnChangevalue(tag_module_header hdr, int[] chl, EQ_CMD paraChange)
        {
            UpdateBypass();
            evnDataChange?.Invoke(chl, MODULE_TYPE.FIR_BYPASS);
        }

        /// <summary>
        /// The window may have sent new coefficients: they are shown here and on the linked strips.
        /// </summary>
        private void winFIR_Closed(object sender, EventArgs e)
        {
            winFIR = null;
            UpdateData();
            evnDataChange?.Invoke(ManageDSP.GetChannelLink(moddata), MODULE_TYPE.FIR_LOAD);
        }
        #endregion

        #region Generator
        private void cmdGen_Click(object sender, RoutedEventArgs e)
        {
            if (winGen != null)
            {
                winGen.Activate();
                return;
            }
            winGen = new frmFIRgen();
            winGen.evnFIRdata += winGen_evnFIRdata;
            winGen.Closed += (s, a) => winGen = null;
            winGen.Show();
        }

        /// <summary>
        /// Extra coefficients are dropped and missing ones are 0.
        /// </summary>
        private void winGen_evnFIRdata(double[] FirData)
        {
            int taps = DSPdata.GETmodelData(moddata).Output_FIR;
            int[] chl = ManageDSP.GetChannelLink(moddata);
            int[] chs = new int[chl.Length + 1];
            chs[0] = moddata.chindex;
            chl.CopyTo(chs, 1);
            foreach (int ch in chs)
            {
                float[] coef = new float[taps];
                for (int n = 0; n < Math.Min(taps, FirData.Length); n++)
                {
                    coef[n] = (float)FirData[n];
                }
                FIRstore.OutputFIRdata[ch].fir_coefs = coef;
            }
            ManageDSP.OUTPUT_FIR_SEND(moddata);
            UpdateData();
            evnDataChange?.Invoke(chl, MODULE_TYPE.FIR_LOAD);
        }
        #endregion

        #region Tools
        /// <summary>
        /// The owner saves the coefficients to a file or loads them from one (FIR_LOAD); after a
        /// load they are shown here and on the linked strips.
        /// </summary>
        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            evnTools?.Invoke(moddata, MODULE_TYPE.FIR_LOAD, kCOMMAND.SAVE_DATA);
        }

        private void cmdLoad_Click(object sender, RoutedEventArgs e)
        {
            evnTools?.Invoke(moddata, MODULE_TYPE.FIR_LOAD, kCOMMAND.LOAD_DATA);
            UpdateData();
            evnDataChange?.Invoke(ManageDSP.GetChannelLink(moddata), MODULE_TYPE.FIR_LOAD);
        }
        #endregion
    }
}
