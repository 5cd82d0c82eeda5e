using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.HeadAmp;
using DSP.Controls.Themes;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.Device
{
    /// <summary>
    /// The input side of a DSTACK window, which has no title bar of its own: the submodel's name
    /// on a strip that moves the window (MousePosChanged) and holds its minimise and close
    /// buttons (evnMinisize, evnExit); the preset list, whose choice is recalled on the device;
    /// the stereo switch of the outputs, which the window carries out (evnDataChange with LINK
    /// and output 1's link: 0 pairs the outputs, any other unlinks them); and a head-amp strip
    /// per input.
    /// </summary>
    public partial class NorneRoInputEditor : UserControl
    {
        #region PROPERTY
        public event MouseButtonEventHandler MousePosChanged;
        public delegate void FormCommand();
        public event FormCommand evnExit;
        public event FormCommand evnMinisize;
        public event ToolsCommand evnTools;
        public delegate void ctrDataChange(int[] link, MODULE_TYPE mod);
        public event ctrDataChange evnDataChange;

        private tag_module_header moddata;
        private HActrl[] strip = new HActrl[0];
        private bool RESupdate;

        public string SubModelName
        {
            get { return txtSubModel.Text; }
            set { txtSubModel.Text = value; }
        }
        #endregion

        public NorneRoInputEditor()
        {
            InitializeComponent();
        }

        public void CreateChannel(tag_module_header hdr)
        {
            moddata = hdr;
            moddata.IOside = IOside.Input;
            stkInput.Children.Clear();
            strip = new HActrl[DSPdata.GetInputPort(moddata)];
            for (int i = 0; i < strip.Length; i++)
            {
                strip[i] = new HActrl(new tag_module_header(moddata, i, IOside.Input));
                strip[i].Phase = true;
                stkInput.Children.Add(strip[i]);
            }
            ThemeChange();
            UpdateLink();
        }

        /// <summary>
        /// The device's presets; the current one (the number Preset_name[0] starts with) is
        /// selected.
        /// </summary>
        public void CreatePreset()
        {
            RESupdate = true;
            DSPdata.tag_name[] names = DSPdata.arrDetail[moddata.DeviceID].Preset_name;
            cboPreset.Items.Clear();
            for (int i = 1; i < names.Length; i++)
            {
                cboPreset.Items.Add(i.ToString("00") + " : " + names[i].Name_String);
            }
            int current = 0;
            if (names.Length > 0 && names[0].Name_String.Length >= 2)
            {
                int.TryParse(names[0].Name_String.Substring(0, 2), out current);
            }
            cboPreset.SelectedIndex = current - 1;
            RESupdate = false;
        }

        public void UpdateData(MODULE_TYPE mod)
        {
            foreach (HActrl s in strip)
            {
                s.UpdateData(mod);
            }
            if (mod == MODULE_TYPE.ALL)
            {
                UpdateLink();
            }
        }

        public void UpdateVU()
        {
            foreach (HActrl s in strip)
            {
                s.UpdateData(MODULE_TYPE.UpdateVUmeter);
            }
        }

        public void ThemeChange()
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            foreach (HActrl s in strip)
            {
                s.UpdateData(MODULE_TYPE.THEME);
            }
        }

        private void UpdateLink()
        {
            cmdLink.Tag = ManageDSP.OutputStore(moddata)[0].Link != 0 ? "delay_on" : "delay_off";
        }

        /// <summary>
        /// The owner notes the bank recall, then the device loads the preset and the scene is
        /// read again.
        /// </summary>
        private void cboPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int number = cboPreset.SelectedIndex + 1;
            if (RESupdate || number <= 0)
            {
                return;
            }
            evnTools?.Invoke(moddata, MODULE_TYPE.BANK, kCOMMAND.RECALL);
            ManageDSP.PRESET_RECALL(moddata.DeviceID, number);
        }

        private void cmdLink_Click(object sender, RoutedEventArgs e)
        {
            evnDataChange?.Invoke(new int[] { ManageDSP.OutputStore(moddata)[0].Link }, MODULE_TYPE.LINK);
            UpdateLink();
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MousePosChanged?.Invoke(this, e);
            e.Handled = true;
        }

        private void cmdExit_Click(object sender, RoutedEventArgs e)
        {
            evnExit?.Invoke();
        }

        private void cmdMinisize_Click(object sender, RoutedEventArgs e)
        {
            evnMinisize?.Invoke();
        }
    }
}
