/*
 * Draws one channel block of a signal chain as a WPF user control. The ModuleType, PortType and
 * DirectPort dependency properties choose the block colour, the port and arrow icons, and the tag
 * and content strings, and ChannelNum fills the channel label. ModuleTypeChange does this work: it
 * runs once from the constructor and again each time ModuleType changes, reading PortType and
 * DirectPort as they stand at that moment. A later change to PortType or DirectPort therefore
 * shows only after the next ModuleType change. Level readings arrive through UpdateVU from any
 * thread, and the edit button reports the block's type and ChannelIndex through evnEdit.
 */
using DSPcore.lib;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using static DSPcore.lib.DataStruct;

namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// Interaction logic for BlockModule.xaml
    /// </summary>
    public partial class BlockModule : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Index sent with evnEdit. Nothing in this class assigns it, so the owner must set it. It
        /// is separate from ChannelNum, which only drives the label.
        /// </summary>
        public int ChannelIndex;
        /// <summary>
        /// The default is a cast number rather than a named member. Change callbacks fire only when
        /// the value differs from the current one, so the constructor applies this default by
        /// calling ModuleTypeChange itself.
        /// </summary>
        public static readonly DependencyProperty ModuleTypeProperty = DependencyProperty.Register("ModuleType", typeof(kStruct.MODULE_TYPE), typeof(BlockModule),
                                                                     new FrameworkPropertyMetadata((kStruct.MODULE_TYPE)1, FrameworkPropertyMetadataOptions.AffectsRender, onModuleTypeChange));

        public kStruct.MODULE_TYPE ModuleType
        {
            get { return (kStruct.MODULE_TYPE)GetValue(ModuleTypeProperty); }
            set { SetValue(ModuleTypeProperty, value); }
        }

        private static void onModuleTypeChange(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BlockModule module = d as BlockModule;
            if (module != null)
            {
                // Writing back the value the property already holds does not raise the callback
                // again, so this line does not recurse.
                module.ModuleType = (kStruct.MODULE_TYPE)(e.NewValue);
                // Rebuilds colour, icons and strings from the new type together with the current
                // PortType and DirectPort.
                module.ModuleTypeChange();
            }
        }

        public static readonly DependencyProperty PortTypeProperty = DependencyProperty.Register("PortType", typeof(PortType), typeof(BlockModule), new FrameworkPropertyMetadata(PortType.Analog, FrameworkPropertyMetadataOptions.AffectsRender, onPortTypeChange));

        public PortType PortType
        {
            get { return (PortType)GetValue(PortTypeProperty); }
            set { SetValue(PortTypeProperty, value); }
        }

        private static void onPortTypeChange(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BlockModule module = d as BlockModule;
            if (module != null)
            {
                // Only stores the value. The icons and content that depend on PortType are chosen
                // in ModuleTypeChange and SetIconOutput, and this callback calls neither.
                module.PortType = (PortType)(e.NewValue);
            }
        }

        /// <summary>
        /// The default -1 shows no number, so a first ChannelNum of 0 still reaches the callback.
        /// </summary>
        public static readonly DependencyProperty ChannelNumProperty = DependencyProperty.Register("ChannelNum", typeof(int), typeof(BlockModule), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender, onChannelNumChange));

        public int ChannelNum
        {
            get { return (int)GetValue(ChannelNumProperty); }
            set { SetValue(ChannelNumProperty, value); }
        }

        private static void onChannelNumChange(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BlockModule module = d as BlockModule;
            if (module != null)
            {
                module.ChannelNum = (int)(e.NewValue);
                // The label is one-based: ChannelNum 0 shows "CH 1" and ChannelNum 7 shows "CH 8".
                module.txtCHnum.Text = "CH " + (module.ChannelNum + 1).ToString();
            }
        }


        public static readonly DependencyProperty DirectPortProperty = DependencyProperty.Register("DirectPort", typeof(bool), typeof(BlockModule),
                                                                            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, onDirectPortChange));
        public bool DirectPort
        {
            get { return (bool)GetValue(DirectPortProperty); }
            set { SetValue(DirectPortProperty, value); }
        }
        private static void onDirectPortChange(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BlockModule module = d as BlockModule;
            if (module != null)
            {
                // Only stores the value. ModuleTypeChange reads DirectPort in the two matrix
                // cases.
                module.DirectPort = (bool)(e.NewValue);
            }
        }

        /// <summary>
        /// These are plain properties with no notification of their own. A new value reaches the
        /// XAML only when OnPropertyChanged is raised for it, as ModuleTypeChange and UpdateLink
        /// do.
        /// </summary>
        public string ModuleTag { get; set; }
        public string ModuleContent { get; set; }
        public string ModuleLink { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the name when this is called from a property setter. The calls
        /// in this class pass the name explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ThemeChange(ResourceDictionary theme)
        { 

        }

        public delegate void EventTransfer(kStruct.MODULE_TYPE mod, int chindex);
        /// <summary>
        /// Raised by the edit button with the block's ModuleType and ChannelIndex.
        /// </summary>
        public event EventTransfer evnEdit;



        public BlockModule()
        {
            InitializeComponent();

            // Bindings without an explicit source resolve against this control's own properties,
            // such as ModuleTag, ModuleContent and ModuleLink.
            this.DataContext = this;

            // Applies the default ModuleType, because no change callback has fired yet.
            ModuleTypeChange();
        }

        /// <summary>
        /// Each case picks the block colour and the left (imgInputPort) and right (imgDest) icons.
        /// The image resources named here must resolve through FindResource, or FindResource
        /// throws.
        /// </summary>
        private void ModuleTypeChange() 
        {
            switch (ModuleType)
            { 
                case kStruct.MODULE_TYPE.MOD_INPUT_PORT:
                    ModuleTag = "INPUT SOURCE";
                    this.clrBlock.Color = (Color)FindResource("BlockPORTinput");

                    // For Analog and AESEBU, imgInputPort keeps whatever source it already had. A
                    // PortType matched by none of these branches changes neither the images nor
                    // ModuleContent.
                    if (this.PortType == PortType.Analog)
                    {
                        this.imgDante.Visibility = Visibility.Hidden;
                        this.ModuleContent = "ANALOG";
                    }
                    else if (this.PortType == PortType.Dante)
                    {
                        this.imgInputPort.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        this.imgDante.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                        this.imgDante.Visibility = Visibility.Visible;
                        this.ModuleContent = "";
                    }
                    else if (this.PortType == PortType.AES67)
                    {
                        this.imgInputPort.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                        this.imgDante.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                        this.imgDante.Visibility = Visibility.Visible;
                        this.ModuleContent = "";
                    }
                    else if (this.PortType == PortType.Bluetooth)
                    {
                        this.imgInputPort.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/bluetooth.png", UriKind.Relative));
                        this.imgDante.Visibility = Visibility.Hidden;
                        this.ModuleContent = "Bluetooth";
                    }
                    else if (this.PortType == PortType.AESEBU)
                    {
                        this.imgDante.Visibility = Visibility.Hidden;
                        this.ModuleContent = "AES/EBU";
                    }
                    // Arrow icons are 25 high, and the port images set in SetIconOutput are 35.
                    this.imgDest.Source = (ImageSource)FindResource("icnDoubleArrow");
                    this.imgDest.Height = 25;
                    break;
                case kStruct.MODULE_TYPE.MOD_INPUT_SRC_MATRIX:
                    this.clrBlock.Color = (Color)FindResource("BlockDSPinput");
                    if (DirectPort == false)
                    {
                        this.imgInputPort.Source = (ImageSource)FindResource("icnArrowRight");
                        this.imgInputPort.Height = 25;
                    }
                    else SetIconOutput();
                    this.imgDest.Source = (ImageSource)FindResource("icnDoubleArrow");
                    this.imgDest.Height = 25;
                    ModuleTag = "INPUT MODULE";
                    ModuleContent = "";
                    break;
                case kStruct.MODULE_TYPE.MOD_OUTPUT_DST_MATRIX:
                    this.clrBlock.Color = (Color)FindResource("BlockDSPoutput");
                    this.imgInputPort.Source = (ImageSource)FindResource("icnMatrix");
                    this.imgInputPort.Height = 25;
                    // With DirectPort set, the right side shows the physical port chosen by
                    // SetIconOutput instead of the double arrow.
                    if (DirectPort == false)
                    {
                        this.imgDest.Source = (ImageSource)FindResource("icnDoubleArrow");
                        this.imgDest.Height = 25;
                    }
                    else SetIconOutput();

                    ModuleTag = "OUTPUT MODULE";
                    ModuleContent = "";
                    break;
                case kStruct.MODULE_TYPE.MOD_OUTPUT_PORT:
                    this.clrBlock.Color = (Color)FindResource("BlockPORToutput");
                    this.imgInputPort.Source = (ImageSource)FindResource("icnMatrix");
                    this.imgInputPort.Height = 25;
                    // In this case ModuleContent is set only inside SetIconOutput. For Bluetooth,
                    // which SetIconOutput does not match, imgDest and ModuleContent keep their
                    // earlier values.
                    SetIconOutput();

                    ModuleTag = "OUTPUT PORT";
                    break;
                // EQ, XOVER and the default case change only the tag, leaving colour, images and
                // ModuleContent as they were.
                case kStruct.MODULE_TYPE.MOD_EQ:
                    ModuleTag = "EQ";
                    break;
                case kStruct.MODULE_TYPE.MOD_XOVER:
                    ModuleTag = "XOVER";
                    break;
                default:
                    ModuleTag = "MODULE";
                    break;
            }
            // Both notifications are raised after the switch, so bindings read the final pair of
            // strings once per type change.
            OnPropertyChanged("ModuleTag");
            OnPropertyChanged("ModuleContent");

        }

        /// <summary>
        /// Sets the right-hand port image at height 35 and the content text for Dante, AES67,
        /// AESEBU and Analog. Dante and AES67 also show their logo in imgDante, and Analog hides
        /// it. Any other PortType leaves everything unchanged.
        /// </summary>
        private void SetIconOutput()
        {
            if(this.PortType == PortType.Dante)
            {
                this.imgDest.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                this.imgDest.Height = 35;
                this.imgDante.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/Dante logo R white - red 300px.png", UriKind.Relative));
                this.imgDante.Visibility = Visibility.Visible;
                this.ModuleContent = "";
            }
            else if (this.PortType == PortType.AES67)
            {
                this.imgDest.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/xlrL.png", UriKind.Relative));
                this.imgDest.Height = 35;
                this.imgDante.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/aes67.png", UriKind.Relative));
                this.imgDante.Visibility = Visibility.Visible;
                this.ModuleContent = "";
            }
            else if (this.PortType == PortType.AESEBU)
            {
                this.imgDest.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/xlrM.png", UriKind.Relative));
                this.imgDest.Height = 35;
                this.ModuleContent = "AES/EBU";
            }
            else if (this.PortType == PortType.Analog)
            {
                this.imgDest.Source = new BitmapImage(new Uri(@"/DSP.Controls;component/Images/xlrM.png", UriKind.Relative));
                this.imgDest.Height = 35;
                this.imgDante.Visibility = Visibility.Hidden;
                this.ModuleContent = "ANALOG";
            }
        }

        public void UpdateLink(byte LinkNum)
        {
            // For example, 0 gives "NO LINK" and 3 gives "LINK 3". The explicit notification is
            // what refreshes the bound text.
            if (LinkNum == 0) this.ModuleLink = "NO LINK";
            else this.ModuleLink = "LINK " + LinkNum.ToString();
            OnPropertyChanged("ModuleLink");
        }

        public void UpdateVU(sbyte mLevel)
        {
            // The background task returns at once, so a meter feed on any thread is not held up.
            // Dispatcher.Invoke then moves the update onto the control's UI thread, where
            // vuDisplay may be touched.
            Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    vuDisplay.isLimit = false;
                    vuDisplay.posvalue = mLevel;
                }));
            });
        }

        /// <summary>
        /// This overload turns on the limit display and sets LimitValue before posvalue. The
        /// single-argument overload clears isLimit again.
        /// </summary>
        public void UpdateVU(sbyte mLevel, sbyte LimLevel)
        {
            Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    vuDisplay.isLimit = true;
                    vuDisplay.LimitValue = LimLevel;
                    vuDisplay.posvalue = mLevel;
                }));
            });
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when no handler is attached.
            if(evnEdit != null)
            {
                evnEdit(this.ModuleType, this.ChannelIndex);
            }
        }
    }
}
