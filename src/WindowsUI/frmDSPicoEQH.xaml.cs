using DSPcore.lib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// The EQH editor of a device: every band of every output EQ (the model's Output_EQ bands),
    /// with frequency, gain, Q and on/off. Each edit is stored for the channel and its linked
    /// channels, then sent with SEND_EQ. Save and load of the EQ to a file are the owner's.
    /// </summary>
    public partial class frmDSPicoEQH : Window
    {
        public delegate void SaveEQdata(int ID, IOside IOside);
        public event SaveEQdata evnSaveFile;
        public event SaveEQdata evnLoadFile;

        public int DeviceID;
        private tag_module_header moddata;
        private byte tmpScene;
        private bool ResUpdate;
        private DispatcherTimer UpdateTimer = new DispatcherTimer();

        private TextBox[][] txtFreq = new TextBox[0][];
        private Slider[][] sliGain = new Slider[0][];
        private TextBlock[][] txtGain = new TextBlock[0][];
        private TextBox[][] txtQ = new TextBox[0][];
        private CheckBox[][] chkOn = new CheckBox[0][];

        public frmDSPicoEQH()
        {
            InitializeComponent();
            UpdateTimer.Interval = TimeSpan.FromMilliseconds(pgmConfig.VUrate);
            UpdateTimer.Tick += UpdateTimer_Tick;
        }

        /// <summary>
        /// The caller clears SceneLoaded and asks for the scene first: the bands are shown once
        /// it is in, and again at every later scene.
        /// </summary>
        public void CtrSetup(tag_module_header hdr)
        {
            moddata = hdr;
            DeviceID = hdr.DeviceID;
            txtTitle.Text = "EQ  " + DSPdata.arrDevice[DeviceID].devName;
            tmpScene = 0;
            UpdateTimer.Start();
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (DSPdata.arrDevice[DeviceID].SceneLoaded != tmpScene)
            {
                tmpScene = DSPdata.arrDevice[DeviceID].SceneLoaded;
                ShowEQ();
            }
        }

        #region Show

        /// <summary>
        /// One row per band: frequency box, gain slider, Q box and on box. A box takes its value
        /// on Enter or when it loses focus.
        /// </summary>
        private void ShowEQ()
        {
            tag_OutputData[] output = ManageDSP.OutputStore(moddata);
            int bands = Math.Min(DSPdata.GETmodelData(moddata).Output_EQ, EQconstaint.BandNum);
            stkEQ.Children.Clear();
            txtFreq = new TextBox[output.Length][];
            sliGain = new Slider[output.Length][];
            txtGain = new TextBlock[output.Length][];
            txtQ = new TextBox[output.Length][];
            chkOn = new CheckBox[output.Length][];
            for (int ch = 0; ch < output.Length; ch++)
            {
                txtFreq[ch] = new TextBox[bands];
                sliGain[ch] = new Slider[bands];
                txtGain[ch] = new TextBlock[bands];
                txtQ[ch] = new TextBox[bands];
                chkOn[ch] = new CheckBox[bands];
                for (int band = 0; band < bands; band++)
                {
                    int c = ch;
                    int b = band;
                    StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                    row.Children.Add(new TextBlock()
                    {
                        Text = DSPdata.GetCHName(DeviceID, ch, IOside.Output) + "  B" + (band + 1).ToString(),
                        Width = 110,
                        Foreground = System.Windows.Media.Brushes.White
                    });

                    txtFreq[c][b] = new TextBox() { Width = 60, Margin = new Thickness(0, 0, 10, 0) };
                    txtFreq[c][b].KeyDown += (s, e) => { if (e.Key == Key.Enter) SetText(c, b, EQ_CMD.EQ_FREQ, txtFreq[c][b].Text); };
                    txtFreq[c][b].LostFocus += (s, e) => SetText(c, b, EQ_CMD.EQ_FREQ, txtFreq[c][b].Text);
                    row.Children.Add(txtFreq[c][b]);

                    sliGain[c][b] = new Slider()
                    {
                        Width = 150,
                        Minimum = EQconstaint.GainMin / 100d,
                        Maximum = EQconstaint.GainMax / 100d,
                        SmallChange = dbScrollStep,
                        LargeChange = 1
                    };
                    sliGain[c][b].ValueChanged += (s, e) => SetBand(c, b, EQ_CMD.EQ_GAIN, sliGain[c][b].Value);
                    row.Children.Add(sliGain[c][b]);
                    txtGain[c][b] = new TextBlock() { Width = 60, Margin = new Thickness(6, 0, 0, 0), Foreground = System.Windows.Media.Brushes.White };
                    row.Children.Add(txtGain[c][b]);

                    txtQ[c][b] = new TextBox() { Width = 50, Margin = new Thickness(0, 0, 10, 0) };
                    txtQ[c][b].KeyDown += (s, e) => { if (e.Key == Key.Enter) SetText(c, b, EQ_CMD.EQ_Q, txtQ[c][b].Text); };
                    txtQ[c][b].LostFocus += (s, e) => SetText(c, b, EQ_CMD.EQ_Q, txtQ[c][b].Text);
                    row.Children.Add(txtQ[c][b]);

                    chkOn[c][b] = new CheckBox() { VerticalAlignment = VerticalAlignment.Center };
                    chkOn[c][b].Click += (s, e) => SetBand(c, b, EQ_CMD.EQ_BYPASS, chkOn[c][b].IsChecked == true ? 0 : 1);
                    row.Children.Add(chkOn[c][b]);

                    stkEQ.Children.Add(row);
                    UpdateBand(c, b);
                }
            }
        }

        /// <summary>
        /// Shows one stored band; the change handlers ignore what this sets.
        /// </summary>
        private void UpdateBand(int ch, int band)
        {
            tag_eq_band eq = ManageDSP.OutputStore(moddata)[ch].EQ[band];
            ResUpdate = true;
            txtFreq[ch][band].Text = eq.freq.ToString();
            sliGain[ch][band].Value = eq.gain / 100d;
            txtGain[ch][band].Text = (eq.gain / 100d).ToString("0.0") + " dB";
            txtQ[ch][band].Text = (eq.q / 100d).ToString("0.00");
            chkOn[ch][band].IsChecked = eq.bypass == 0;
            ResUpdate = false;
        }

        #endregion

        #region Edit

        /// <summary>
        /// A typed number is taken; anything else puts the stored value back.
        /// </summary>
        private void SetText(int ch, int band, EQ_CMD cmd, string text)
        {
            double value;
            if (double.TryParse(text, out value))
            {
                SetBand(ch, band, cmd, value);
            }
            else
            {
                UpdateBand(ch, band);
            }
        }

        /// <summary>
        /// Stores the value, limited to the EQ's range, for the channel and every channel linked
        /// to it, sends it and shows the stored band again. Frequency is in Hz, gain in dB, Q
        /// as is, bypass 1 for off.
        /// </summary>
        private void SetBand(int ch, int band, EQ_CMD cmd, double value)
        {
            if (ResUpdate)
            {
                return;
            }
            tag_module_header hdr = new tag_module_header(moddata, ch, IOside.Output);
            int[] chLink = ManageDSP.GetChannelLink(hdr);
            WriteBand(ch, band, cmd, value);
            for (int i = 0; i < chLink.Length; i++)
            {
                WriteBand(chLink[i], band, cmd, value);
            }
            ManageDSP.SEND_EQ(hdr, band, cmd);
            UpdateBand(ch, band);
            for (int i = 0; i < chLink.Length; i++)
            {
                UpdateBand(chLink[i], band);
            }
        }

        private void WriteBand(int ch, int band, EQ_CMD cmd, double value)
        {
            tag_eq_band eq = ManageDSP.OutputStore(moddata)[ch].EQ[band];
            switch (cmd)
            {
                case EQ_CMD.EQ_FREQ:
                    eq.freq = (ushort)Math.Round(Math.Clamp(value, FFTConstaint.FreqTable[0], FFTConstaint.FreqTable[FFTConstaint.FreqTable.Length - 1]));
                    break;
                case EQ_CMD.EQ_GAIN:
                    eq.gain = (short)Math.Round(Math.Clamp(value * 100, EQconstaint.GainMin, EQconstaint.GainMax));
                    break;
                case EQ_CMD.EQ_Q:
                    eq.q = (ushort)Math.Round(Math.Clamp(value * 100, EQconstaint.QMin, EQconstaint.QMax));
                    break;
                case EQ_CMD.EQ_BYPASS:
                    eq.bypass = (byte)value;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The owner writes or reads the file; after a load the bands are shown again.
        /// </summary>
        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            if (evnSaveFile != null)
                evnSaveFile(DeviceID, IOside.Output);
        }

        private void cmdLoad_Click(object sender, RoutedEventArgs e)
        {
            if (evnLoadFile != null)
            {
                evnLoadFile(DeviceID, IOside.Output);
                ShowEQ();
            }
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            UpdateTimer.Stop();
        }

        private void frmHeader_evnExit()
        {
            Close();
        }

        private void frmHeader_evnMinisize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
    }
}
