/*
 * A WPF control for one input or output port block of a DSP device: connector and logo images, a
 * trim knob with a text box, mute and phase buttons, a link selector and a VU meter. The
 * constructors that take a module header wrap it in a Port_DATA object. They derive the direction
 * from the header's IO side, fill the link choices, set colour and images, then load the current
 * values, in that order. Each user edit writes into that Port_DATA and raises evnDataChange with
 * the channel link array, the kind of change and the IO side. Outside code pushes changes back in
 * through the UpdateData overloads and UpdateVU.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using DSPcore.lib;
using DSP.Controls.Knob;


using static DSPcore.lib.ManageGroup;

#pragma warning disable IDE1006   // use prefix 'm_' for private fields

namespace DSP.Controls.ControlBlock
{
    public  partial class BlockPort : UserControl
    {
        /// <summary>
        /// Header of the module this port shows. GroupID and DeviceID choose the device model,
        /// IOside chooses the direction, and chindex gives the port label. The parameterless
        /// constructor leaves it at its default.
        /// </summary>
        kStruct.tag_module_header modData; 
        /// <summary>
        /// Port state that the edit handlers read and change. The parameterless constructor never
        /// creates it, which is why the mute, phase, knob and link handlers return early when it is
        /// null.
        /// </summary>
        Port_DATA portData;
        /// <summary>
        /// Count of ports in this direction that match PortType on the device model, as set by
        /// CreatePortData. Analog takes the analog count and any other type takes the digital
        /// count.
        /// </summary>
        private int Portnum;
        /// <summary>
        /// Analog plus digital port count for the current direction. Half of it, rounded down, is
        /// the number of link choices.
        /// </summary>
        private int TotalPort;
        


/// <summary>
/// Colours indexed by link number: index 0 is the "noGroup" resource and 1 to 19 are "Group1" to
/// "Group19". UpdateData uses portData.Link as the index, so a drawn link must be below 20.
/// </summary>
Color[] SourceLineBrush;

        /// <summary>
        /// Direction of the port block. The default is MOD_DANTE_TX, which matches neither port
        /// branch, so a block keeps no direction until a constructor sets one.
        /// </summary>
        public  static readonly DependencyProperty ModuleTypeProperty = DependencyProperty.Register(
                                                                         "ModuleType", 
                                                                          typeof(kStruct.MODULE_TYPE),
                                                                          typeof(BlockPort),
                                                                          new FrameworkPropertyMetadata(kStruct.MODULE_TYPE.MOD_DANTE_TX,
                                                                          FrameworkPropertyMetadataOptions.AffectsRender,
                                                                          new PropertyChangedCallback(onModuleTypeChange)));
        /// <summary>
        /// Writes the new value back to the same property. WPF only raises the callback when the
        /// effective value changes, so this does not recurse.
        /// </summary>
        private static void onModuleTypeChange(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            BlockPort? port = d as BlockPort;
            if (port != null)
                port.ModuleType = (kStruct.MODULE_TYPE)e.NewValue;
        }
        public kStruct.MODULE_TYPE ModuleType
        {
            get { return (kStruct.MODULE_TYPE)GetValue(ModuleTypeProperty); }
            set { SetValue(ModuleTypeProperty, value); }
        }
                
        /// <summary>
        /// Connector kind shown by the block. ModuleTypeChange and CreatePortData branch on it, so
        /// the constructors set it before calling them.
        /// </summary>
        public static readonly DependencyProperty PortTypeProperty = DependencyProperty.Register(
                                                                     "PortType", 
                                                                      typeof(DataStruct.PortType),
                                                                      typeof(BlockPort),
                                                                      new FrameworkPropertyMetadata(DataStruct.PortType.Analog,
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      new PropertyChangedCallback(onPortTypeChange)));
        private static void onPortTypeChange(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            BlockPort? port = d as BlockPort;
            if (port != null)
                port.PortType = (DataStruct.PortType)e.NewValue;
        }
        public DataStruct.PortType PortType
        {
            get { return (DataStruct.PortType)GetValue(PortTypeProperty); }
            set { SetValue(PortTypeProperty, value); }
        }
        /// <summary>
        /// Looks up the device model: it reads the group device table when GroupID is above 0, and
        /// the device table by DeviceID otherwise. Every port count in CreatePortData comes from
        /// here.
        /// </summary>
        kStruct.Device_Model DeviceModel()
        {
            if (modData.GroupID>0) 
               return arrGroupDevice[modData.GroupID].ModelData; 
            else
                return DSPdata.arrDevice[modData.DeviceID].ModelData;
        }

        /// <summary>
        /// Designer or bare constructor: only loads the colours and sets the knob range to -80 to 0
        /// dB. portData stays null, so the guarded handlers do nothing.
        /// </summary>
        public BlockPort()
        {
            InitializeComponent();
            CreateColor();
            knbTrim.MinDBvalue = -80;
            knbTrim.MaxDBvalue = 0;
        }
        /// <summary>
        /// ExtraPort is not read; apart from that, this builds the block exactly like the
        /// two-argument constructor.
        /// </summary>
        public BlockPort(kStruct.tag_module_header hdr, DataStruct.PortType typ, int ExtraPort)
        {
            InitializeComponent();
            CreateColor();
            modData = hdr;
            portData = new Port_DATA(modData);
            knbTrim.MinDBvalue = -80;
            knbTrim.MaxDBvalue = 0;
            PortType = typ;
            // Digital ports map to the same module type as analog ports. Any other IOside leaves
            // ModuleType at its default, and then neither the port counts nor the block colour are
            // set.
            if (modData.IOside==DSPcore.lib.IOside.INPUT_ANALOG || modData.IOside ==DSPcore.lib.IOside.INPUT_DIGITAL)
                ModuleType = kStruct.MODULE_TYPE.MOD_INPUT_PORT;
            else if (modData.IOside == DSPcore.lib.IOside.OUTPUT_ANALOG || modData.IOside == DSPcore.lib.IOside.OUTPUT_DIGITAL)
                ModuleType = kStruct.MODULE_TYPE.MOD_OUTPUT_PORT;

            // CreatePortData needs ModuleType and PortType already set. UpdateData needs cboLink
            // filled first, because it only selects a link index the combo box holds.
            CreatePortData();
            ModuleTypeChange();

            UpdateData();
        }
        /// <summary>
        /// Sets up a block from a module header. The steps run in a fixed order: colours,
        /// Port_DATA, knob range, PortType, direction, link choices, images, then values.
        /// </summary>
        public BlockPort(kStruct.tag_module_header hdr, DataStruct.PortType typ)
        {
            InitializeComponent();
            CreateColor();
            modData = hdr;
            portData = new Port_DATA(modData);
            knbTrim.MinDBvalue = -80;
            knbTrim.MaxDBvalue = 0;
            PortType = typ;
            if (modData.IOside==DSPcore.lib.IOside.INPUT_ANALOG || modData.IOside ==DSPcore.lib.IOside.INPUT_DIGITAL)
                ModuleType = kStruct.MODULE_TYPE.MOD_INPUT_PORT;
            else if (modData.IOside == DSPcore.lib.IOside.OUTPUT_ANALOG || modData.IOside == DSPcore.lib.IOside.OUTPUT_DIGITAL)
                ModuleType = kStruct.MODULE_TYPE.MOD_OUTPUT_PORT;

            CreatePortData();
            ModuleTypeChange();

            UpdateData();
        }
        /// <summary>
        /// Must run before any UpdateData, because UpdateData indexes this array. FindResource
        /// throws if any of the twenty colour keys is missing.
        /// </summary>
        void CreateColor()
        {
            SourceLineBrush = new Color[20]; 
            SourceLineBrush[0] = (Color)FindResource("noGroup");
            SourceLineBrush[1] = (Color)FindResource("Group1");
            SourceLineBrush[2] = (Color)FindResource("Group2");
            SourceLineBrush[3] = (Color)FindResource("Group3");
            SourceLineBrush[4] = (Color)FindResource("Group4");
            SourceLineBrush[5] = (Color)FindResource("Group5");
            SourceLineBrush[6] = (Color)FindResource("Group6");
            SourceLineBrush[7] = (Color)FindResource("Group7");
            SourceLineBrush[8] = (Color)FindResource("Group8");
            SourceLineBrush[9] = (Color)FindResource("Group9");
            SourceLineBrush[10] = (Color)FindResource("Group10");
            SourceLineBrush[11] = (Color)FindResource("Group11");
            SourceLineBrush[12] = (Color)FindResource("Group12");
            SourceLineBrush[13] = (Color)FindResource("Group13");
            SourceLineBrush[14] = (Color)FindResource("Group14");
            SourceLineBrush[15] = (Color)FindResource("Group15");
            SourceLineBrush[16] = (Color)FindResource("Group16");
            SourceLineBrush[17] = (Color)FindResource("Group17");
            SourceLineBrush[18] = (Color)FindResource("Group18");
            SourceLineBrush[19] = (Color)FindResource("Group19");

        }
  
        /// <summary>
        /// If ModuleType is neither port direction, Portnum and TotalPort keep their previous
        /// values, which are 0 on a new block, so only "NO LINK" is offered.
        /// </summary>
        public void CreatePortData()
        {
            if (ModuleType ==  kStruct.MODULE_TYPE.MOD_INPUT_PORT)
            {
                if (PortType==DataStruct.PortType.Analog )
                {
                    Portnum= DeviceModel().input_port_analog;
                   
                }
                else     Portnum= DeviceModel().input_port_digital;
                TotalPort = DeviceModel().input_port_analog + DeviceModel().input_port_digital;
            }
            else if (ModuleType == kStruct.MODULE_TYPE.MOD_OUTPUT_PORT)
            {
                if (PortType==DataStruct.PortType.Analog )
                {
                    Portnum= DeviceModel().output_port_analog;
                   
                }
                else     Portnum= DeviceModel().output_port_digital;
                TotalPort = DeviceModel().output_port_analog + DeviceModel().output_port_digital;
            }

            // Worked example: 8 analog plus 4 digital inputs give TotalPort 12 and TotalLink 6, so
            // the combo holds "NO LINK" and "LINK 1" to "LINK 6", which is 7 items. An odd total
            // such as 9 gives 4 links through integer division.
            int TotalLink = TotalPort/2;
            // The list is rebuilt from scratch, so combo index 0 always means no link and index n
            // means LINK n, the same numbering portData.Link uses.
            cboLink.Items.Clear();
            cboLink.Items.Add("NO LINK");
            for (int i = 0; i < TotalLink; ++i)
            {
                cboLink.Items.Add("LINK " +(i + 1).ToString());
            }
            // chindex is zero-based, so chindex 0 is shown as "PORT 1".
            txtPortNum.Text= "PORT " + (modData.chindex+1).ToString();
        }
     
        /// <summary>
        /// Chooses the block colour by direction, and the connector and logo images by direction
        /// and PortType. A PortType that matches no branch keeps whatever images the control
        /// already had.
        /// </summary>
        private void ModuleTypeChange()
        {
            // On a primary monitor shorter than 1082 pixels, the connector image is collapsed.
            // Nothing in this method makes it visible again.
            if (System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height<1082)
            {
                imgInputPort.Visibility=Visibility.Collapsed;
            }
            switch (ModuleType)
            {
                case kStruct.MODULE_TYPE.MOD_INPUT_PORT:
                     // Analog inputs use the female XLR image and outputs the male one. Dante and
                     // AES67 share xlrL in both directions and differ only in the logo.
                     clrBlock.Color =(Color)FindResource("BlockPORTinput");
                     if (PortType==DataStruct.PortType.Analog)
                     {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrF.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Collapsed; 
                        txtAnalog.Visibility=Visibility.Visible; 
                    }
                    else if (PortType==DataStruct.PortType.Dante)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        imgDante.Source=new BitmapImage(new Uri("/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Visible;
                        txtAnalog.Visibility=Visibility.Collapsed; 
                    }
                    else if (PortType==DataStruct.PortType.AES67)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        imgDante.Source=new BitmapImage(new Uri("/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Visible; 
                        txtAnalog.Visibility=Visibility.Collapsed; 
                    }
                    else if (PortType==DataStruct.PortType.Bluetooth)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/bluetooth.png", UriKind.Relative));
                        imgDante.Source=new BitmapImage(new Uri("/DSP.Controls;component/Images/bllogo.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Visible; 
                        txtAnalog.Visibility=Visibility.Collapsed; 
                    }
                    else if (PortType==DataStruct.PortType.AESEBU)
                    {
                        // The AES/EBU port shows the male connector resource and relabels the text
                        // as "AES/EBU". This label text is not reset if the port type changes
                        // later.
                        imgInputPort.Source = (ImageSource)FindResource("icnXLRm"); 
                        imgDante.Visibility=Visibility.Collapsed;
                        txtAnalog.Text="AES/EBU"; 
                        txtAnalog.Visibility=Visibility.Visible; 
                    }
                break;
                case kStruct.MODULE_TYPE.MOD_OUTPUT_PORT:
                    // The output branch mirrors the input branch; only the block colour and the
                    // analog connector image differ.
                    clrBlock.Color=(Color)FindResource("BlockPORToutput");                                      
                    if (PortType==DataStruct.PortType.Analog)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrM.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Collapsed; 
                        txtAnalog.Visibility=Visibility.Visible; 
                    }
                    else if (PortType==DataStruct.PortType.Dante)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        imgDante.Source=new BitmapImage(new Uri("/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Visible;
                        txtAnalog.Visibility=Visibility.Collapsed; 
                    }
                    else if (PortType==DataStruct.PortType.AES67)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        imgDante.Source=new BitmapImage(new Uri("/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Visible; 
                        txtAnalog.Visibility=Visibility.Collapsed; 
                    }
                    else if (PortType==DataStruct.PortType.Bluetooth)
                    {
                        imgInputPort.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/bluetooth.png", UriKind.Relative));
                        imgDante.Source= new BitmapImage(new Uri("/DSP.Controls;component/Images/bllogo.png", UriKind.Relative));
                        imgDante.Visibility=Visibility.Visible; 
                        txtAnalog.Visibility=Visibility.Collapsed; 
                    }
                    else if (PortType==DataStruct.PortType.AESEBU)
                    {
                        imgInputPort.Source = (ImageSource)FindResource("icnXLRm"); 
                        imgDante.Visibility=Visibility.Collapsed;
                        txtAnalog.Text="AES/EBU"; 
                        txtAnalog.Visibility=Visibility.Visible; 
                    }
                break;
            }
        }

        /// <summary>
        /// Full refresh from portData. It reruns UpdateLink first, then sets the gain text and
        /// knob, the mute and phase button tags, and the link selection with its colour.
        /// </summary>
        public void UpdateData()
        {
            portData.UpdateLink();
            txtTrim.Text=portData.Gain_db.ToString() + " dB";
            knbTrim.dbValue=portData.Gain_db;
            // The mute button's Tag is "mute" while the port is unmuted and "un_mute" otherwise.
            // Phase works the same way, with "nor" for normal and "inv" for any other value.
            if (portData.Mute== kMUTE.DSP_UNMUTE)
                cmdMute.Tag="mute";
            else cmdMute.Tag="un_mute";
            if (portData.Phase== kPHASE.DSP_PHASE_NORMAL) 
                cmdPhase.Tag="nor";
            else cmdPhase.Tag="inv";
                   
            // A link index the combo box does not hold is skipped, and the current selection and
            // knob colour stay as they were.
            if (portData.Link < cboLink.Items.Count)
            {
                cboLink.SelectedIndex=portData.Link;
                // The knob's source-line colour follows the link group. For example, Link 3 draws
                // the knob with the "Group3" colour.
                knbTrim.SLDbrush=new SolidColorBrush(SourceLineBrush[portData.Link]);
            }   
        }
      /// <summary>
      /// Refreshes only the controls tied to one kind of change. MOD_MIXER_MATRIX stands for a
      /// phase change here, and types not listed do nothing.
      /// </summary>
      public void UpdateData(kStruct.MODULE_TYPE mtype)
        {
            switch (mtype)
            {
            case kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN:
                txtTrim.Text=portData.Gain_db.ToString() + " DB";
                knbTrim.dbValue=portData.Gain_db;
                break;
            case kStruct.MODULE_TYPE.MOD_MUTE:
                if (portData.Mute== kMUTE.DSP_UNMUTE)
                    cmdMute.Tag="mute";
                else cmdMute.Tag="un_mute";
                break;
            case kStruct.MODULE_TYPE.MOD_MIXER_MATRIX:
                if (portData.Phase== kPHASE.DSP_PHASE_NORMAL) 
                    cmdPhase.Tag="nor";
                else cmdPhase.Tag="inv";
                break;
            // Both network types stand for a link change, matching what cboLink_DropDownClosed
            // refreshes; ALL and DEVICE reload the whole port the same way.
            case kStruct.MODULE_TYPE.MOD_DANTE_TX:
            case kStruct.MODULE_TYPE.MOD_DANTE_RX:
            case kStruct.MODULE_TYPE.ALL:
            case kStruct.MODULE_TYPE.DEVICE:
                    portData.UpdateLink();
                    UpdateData();
                break;
                
            }
        }
      
        /// <summary>
        /// Signature for change notices: the channel link array from Port_DATA, the kind of change,
        /// and the port's IO side.
        /// </summary>
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType,IOside side);      
        /// <summary>
        /// Raised after every user edit with the kind of change: MOD_MUTE for mute,
        /// MOD_MIXER_MATRIX for phase, MOD_PRE_AMP_GAIN for any gain edit, and ALL for a link
        /// change.
        /// </summary>
        public  event  ctrDataChange evnDataChange;

        /// <summary>
        /// Can be called from any thread. A task marshals the level onto the meter's dispatcher
        /// with Invoke, so the task waits until the UI thread has set it. Levels sent in quick
        /// succession may land out of order.
        /// </summary>
        public void UpdateVU(sbyte lev)

        {
            Task.Factory.StartNew(() =>
            {
                    vuPFL.Dispatcher.Invoke(new Action(() =>
                        {
                            vuPFL.posvalue = lev;
                        }));
            });
        }

        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            if (portData == null) 
                return;
            // Toggles the mute state: DSP_MUTE becomes DSP_UNMUTE, and any other value becomes
            // DSP_MUTE.
            portData.Mute = portData.Mute == kMUTE.DSP_MUTE ? kMUTE.DSP_UNMUTE : kMUTE.DSP_MUTE;
            UpdateData(kStruct.MODULE_TYPE.MOD_MUTE);
            if (evnDataChange != null)
                evnDataChange.Invoke(portData.chLink,  kStruct.MODULE_TYPE.MOD_MUTE, modData.IOside);

        }

        private void cmdPhase_Click(object sender, RoutedEventArgs e)
        {
            if (portData == null) 
                return;
            // Toggles phase: DSP_PHASE_REVERT becomes normal, and any other value becomes
            // DSP_PHASE_REVERT.
            portData.Phase = portData.Phase == kPHASE.DSP_PHASE_REVERT ? kPHASE.DSP_PHASE_NORMAL : kPHASE.DSP_PHASE_REVERT;
            UpdateData(kStruct.MODULE_TYPE.MOD_MIXER_MATRIX); 
            if (evnDataChange != null)
                evnDataChange.Invoke(portData.chLink,kStruct.MODULE_TYPE.MOD_MIXER_MATRIX, modData.IOside);

        }

        /// <summary>
        /// The knob is the source of this change, so only the text and the stored gain are updated
        /// before the change notice is raised.
        /// </summary>
        private void knbTrim_evnValueChange(double dbValue)
        {
            if (portData == null) 
                return;
            portData.Gain_db=dbValue;
            txtTrim.Text=portData.Gain_db.ToString() + " DB";
            if (evnDataChange != null)
                evnDataChange.Invoke(portData.chLink, kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);

        }

        private void cboLink_DropDownClosed(object sender, EventArgs e)
        {
            if (portData == null) 
                return;

            // A SelectedIndex of -1, meaning nothing is selected, and a reselection of the current
            // link both leave the state untouched and raise no event.
            if (cboLink.SelectedIndex < 0 ) 
                return;

            byte lastSelected = portData.Link;
            if ((byte)cboLink.SelectedIndex == lastSelected) 
                return;
            portData.Link = (byte)cboLink.SelectedIndex;
            // Runs UpdateLink and a full refresh before raising the event, so chLink already
            // reflects the new link when listeners read it.
            UpdateData(kStruct.MODULE_TYPE.MOD_DANTE_RX);
            if (evnDataChange != null)
                evnDataChange.Invoke(portData.chLink,kStruct.MODULE_TYPE.ALL, modData.IOside);
        }

        /// <summary>
        /// The Up and Down keys step the gain through Port_DATA's INCgain and DECgain, then sync
        /// the knob and text. Any other key falls through unhandled.
        /// </summary>
        private void txtTrim_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                portData.INCgain();
                knbTrim.dbValue=portData.Gain_db;
                txtTrim.Text=portData.Gain_db.ToString() + " DB";
                if (evnDataChange != null)
                    evnDataChange.Invoke(portData.chLink , kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);
            }
            else if (e.Key == Key.Down)
            {
            portData.DECgain(); 
                knbTrim.dbValue=portData.Gain_db;
                txtTrim.Text=portData.Gain_db.ToString() + " DB";
                if (evnDataChange != null)
                    evnDataChange.Invoke(portData.chLink , kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);
            }

        }

        /// <summary>
        /// Throws away unconfirmed typing by rewriting the text from the stored gain.
        /// </summary>
        private void txtTrim_LostFocus(object sender, RoutedEventArgs e)
        {
            txtTrim.Text=portData.Gain_db.ToString() + " DB"; 
        }

        /// <summary>
        /// Enter commits the typed value. Text that still carries the " DB" suffix fails TryParse,
        /// and the typed text then stays until focus loss restores it. The display is read back
        /// from Gain_db after the assignment.
        /// </summary>
        private void txtTrim_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key==Key.Enter)
            {
                e.Handled=true;
                // TryParse uses the current culture. For example, "-12.5" becomes -12.5 dB and is
                // sent as a MOD_PRE_AMP_GAIN change.
                if (double.TryParse(txtTrim.Text, out double newdb))
                {
                    portData.Gain_db=newdb;
                    txtTrim.Text=portData.Gain_db.ToString() + " DB";
                    knbTrim.dbValue=portData.Gain_db;
                    if (evnDataChange != null)
                        evnDataChange.Invoke(portData.chLink , kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);
                }
            }

        }

        /// <summary>
        /// Wheel up raises the gain by one step and wheel down lowers it. A Delta of 0 changes
        /// nothing and raises no event.
        /// </summary>
        private void txtTrim_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta>0)
            {
                portData.INCgain();
                txtTrim.Text=portData.Gain_db.ToString() + " DB";
                knbTrim.dbValue=portData.Gain_db;
                if (evnDataChange != null)
                    evnDataChange.Invoke(portData.chLink , kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);
            }
            else if (e.Delta<0)
            {
                portData.DECgain();
                txtTrim.Text=portData.Gain_db.ToString() + " DB";
                knbTrim.dbValue=portData.Gain_db;
                if (evnDataChange != null)
                    evnDataChange.Invoke(portData.chLink,kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);
            }

        }

        /// <summary>
        /// Selects all text of whichever TextBox raised the event; any other sender is ignored.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
                tb.SelectAll();
        }

        /// <summary>
        /// Blocks any typed input containing a character other than a digit, '.' or '-'. Order and
        /// count are not checked, so "1.-2" gets through here and then fails TryParse on Enter.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// The first click on an unfocused TextBox is swallowed and focus is set in code, so the
        /// click does not place the caret. Later clicks behave normally.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox tb)
            if (!tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        /// <summary>
        /// Sets the gain from the first three characters of the clicked TextBlock's text, with
        /// spaces removed. For example, "-20 dB" becomes "-20", which is -20 dB, and "-6 dB"
        /// becomes "-6 ", which is -6 dB. Text shorter than three characters is ignored.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        { 
           
            string strvalue = (sender as System.Windows.Controls.TextBlock).Text;
            if(strvalue.Length> 3)
                strvalue = strvalue.Remove(3);
            if (strvalue.Length < 3)
                return;
            double newdb = double.Parse(strvalue.Replace(" ", ""));
                portData.Gain_db=newdb;
                knbTrim.dbValue=newdb;
                txtTrim.Text=portData.Gain_db.ToString() + " DB";
                if (evnDataChange != null)
                    evnDataChange.Invoke(portData.chLink , kStruct.MODULE_TYPE.MOD_PRE_AMP_GAIN, modData.IOside);

        }
    }
}
