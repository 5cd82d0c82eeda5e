/*
 * Edits the FIR coefficients and the FIR bypass flag of one output channel. The properties below
 * pick the group store when GroupID > 0 and the device store otherwise. The constructor copies the
 * stored coefficients into firData. Import replaces firData from a text file, and Export writes it
 * out. Send stores firData and then calls OUTPUT_FIR_SEND. Bypass flips the stored flag, sends it,
 * refreshes the button and raises EvnChangevalue. Setters also write to every channel index in
 * chLink, so UpdateLink must be called after the link settings change.
 */
using DSPcore.lib;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DSPcore.lib.kStruct;
using static DSPcore.lib.ManageDSP;
using static DSPcore.lib.ManageGroup;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// frmFIR.xaml 的互動邏輯
    /// </summary>
    public partial class frmFIR : Window
    {
        private DSPcore.lib.kStruct.tag_module_header modData;
        /// <summary>
        /// Indexes of the channels linked to this one, from GetChannelLink. An empty array means
        /// writes touch only chindex.
        /// </summary>
        public int[] chLink;
        public float[] firData;
        private string[] readText;

        /// <summary>
        /// Raised only by the bypass toggle, with the header, the current links and
        /// SEND_FIR_SWITCH.
        /// </summary>
        public event EQbandChange? EvnChangevalue;
        public delegate void EQbandChange(DSPcore.lib.kStruct.tag_module_header hdr, int[] chl, EQ_CMD paraChange);


        /// <summary>
        /// Assignment stores the same array reference for chindex and for each linked channel, so
        /// they all share one array object. importFIR and the constructor always build a new
        /// firData, so a later import does not alter what was stored.
        /// </summary>
        public float[] fir_coefs
        {
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[modData.chindex].fir_coefs;
                return DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[modData.chindex].fir_coefs;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[modData.chindex].fir_coefs = value;
                }
                else
                {
                    DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[modData.chindex].fir_coefs = value;
                }
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[chLink[i]].fir_coefs = value;
                        }
                        else
                        {
                            DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[chLink[i]].fir_coefs = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setter writes the same flag to chindex and to each chLink entry in whichever store
        /// GroupID selects.
        /// </summary>
        private byte FIRbypass
        {
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass;
                return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass = value;
                }
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].FirBypass = value;
                        }
                        else
                        {
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].FirBypass = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tap count from the model data. It sizes firData and bounds every copy in this window; at
        /// zero, firData is never allocated.
        /// </summary>
        private int FIRtabs
        {
            get 
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_FIR;
                return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_FIR;
            }
        }
        
        /// <summary>
        /// FIR UI shows band data structure
        /// </summary>
        /// <param name="hdr">module header</param>
        public frmFIR(tag_module_header hdr)
        {
            InitializeComponent();
            modData = hdr;
            chLink = DSPcore.lib.ManageDSP.GetChannelLink(hdr);
            // chindex is zero-based but shown one-based: chindex 0 gives "1" and the title "FIR CH
            // 1".
            txtCH.Text = (modData.chindex + 1).ToString();
            this.Title = "FIR CH " + txtCH.Text;
            // Works on a private copy so imports can change firData without touching the stored
            // coefficients until Send. A store still empty (a group before its first Send) gives
            // zeros.
            if (FIRtabs > 0)
            {
                firData = new float[FIRtabs];
                // A store shorter than the tap count leaves the tail at zero: 256 stored values
                // with 512 taps leave entries 256 to 511 at 0. A longer store is cut at the tap
                // count.
                Array.Copy(fir_coefs, firData, Math.Min(fir_coefs.Length, FIRtabs));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // SEND_FIR_DATA runs both refreshes, so the first display covers the coefficients and
            // the bypass state.
            UpdateFIR(EQ_CMD.SEND_FIR_DATA);
        }

        public void UpdateLink()
        {
            // Later sets of fir_coefs and FIRbypass use the refreshed list. Links already written
            // are not revisited.
            chLink = DSPcore.lib.ManageDSP.GetChannelLink(modData);
        }

        /// <summary>
        /// after FIR parameter changed for refresh UI data
        /// </summary>
        public void UpdateFIR(EQ_CMD cmd)
        {
            // Commands other than these two are ignored.
            switch (cmd)
            {
                case EQ_CMD.SEND_FIR_DATA:
                    UpdateFIRdata();
                    UpdateBypass();
                    break;
                case EQ_CMD.SEND_FIR_SWITCH:
                    UpdateBypass();
                    break;
            }
        }

        private void UpdateFIRdata()
        {
            if (FIRtabs > 0)
            {
                // Reads FIRtabs entries of firData, which relies on firData having that length;
                // both the constructor and importFIR size it to FIRtabs.
                double[] temp = new double[FIRtabs];
                for (int i = 0; i < FIRtabs; i++)
                {
                    temp[i] = firData[i];
                };
            }
        }

        private void UpdateBypass()
        {
            // A flag of 0 selects "eq_off_small"; any nonzero value selects "eq_on_small".
            if (FIRbypass == 0)
            {
                cmdBypass.Tag = "eq_off_small";
            }
            else
            {
                cmdBypass.Tag = "eq_on_small";
            }
        }

        /// <summary>
        /// One coefficient per line, parsed with the invariant culture. Blank lines are skipped; a
        /// non-numeric line throws before firData is replaced. Extra lines are dropped and missing
        /// ones stay zero: 300 lines into 512 taps leaves entries 300 to 511 at 0. Nothing reaches
        /// the device until Send.
        /// </summary>
        private void importFIR(string filePath)
        {
            // Writes the status text on the shared kStruct.ProcBar.
            kStruct.ProcBar.Content = "Loading rePhase File";
            // Lines holding only whitespace are dropped before parsing, so they do not take a tap
            // position.
            readText = File.ReadAllLines(filePath, Encoding.UTF8).Where(line => line.Trim() != "").ToArray();
            float[] fCoef = new float[readText.Length];
            for (int i = 0; i < readText.Length; i++)
            {
                fCoef[i] = float.Parse(readText[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            // Reached only after every line parsed, so a bad file leaves the previous firData
            // intact.
            firData = new float[FIRtabs];
            Array.Copy(fCoef, firData, Math.Min(fCoef.Length, firData.Length));
            UpdateFIRdata();
        }

        private void cmdImport_Click(object sender, RoutedEventArgs e)
        {

            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "rePhase Text File (*.txt)|*.txt";
            if (openFileDlg.ShowDialog() == true)
            {
                importFIR(openFileDlg.FileName);
            }
        }

        private void cmdSendFIR_Click(object sender, RoutedEventArgs e)
        {
            // Stored coefficients are updated first because OUTPUT_FIR_SEND receives only the
            // header. The setter stores them for the linked channels too, which the send also
            // reads.
            fir_coefs = firData;
            DSPcore.lib.ManageDSP.OUTPUT_FIR_SEND(modData);
        }

        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // Any nonzero flag goes to 0, and 0 goes to 1.
            if (FIRbypass == 0)
            {
                FIRbypass = 1;
            }
            else
            {
                FIRbypass = 0;
            }
            // The send gets only the header, so the flag is stored first. The button and listeners
            // are updated after the send.
            DSPcore.lib.ManageDSP.OUTPUT_FIR_BYPASS(modData);
            UpdateBypass();
            if (EvnChangevalue != null)
                EvnChangevalue(modData, chLink, EQ_CMD.SEND_FIR_SWITCH);
        }

        private void frmHeader_evnExit()
        {
            this.Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed) this.DragMove();
        }

        private void frmHeader_evnMinisize()
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Export: writes the window's coefficients (imported or loaded, sent or not) one per line
        /// in the invariant culture, the format importFIR reads back.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = "rePhase Text File (*.txt)|*.txt";
            if (saveFileDlg.ShowDialog() == true)
            {
                // The invariant culture writes a dot as the decimal separator whatever the system
                // locale, which matches the parse in importFIR.
                File.WriteAllLines(saveFileDlg.FileName, firData.Select(c => c.ToString(System.Globalization.CultureInfo.InvariantCulture)), Encoding.UTF8);
            }
        }
    }
}
