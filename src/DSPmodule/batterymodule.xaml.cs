/*
 * Shows a battery voltage as a bar meter and as text. Volt, LowVolt and HighVolt are dependency
 * properties. SetVolt stores a new Volt and calls UpdateVolt, which loads the voltage bounds from
 * DSPdata for moddata when HighVolt is still 0. UpdateVolt then turns the voltage into a meter
 * value with TConvert.BatteryCalc and pushes it to DisplayVolt, the bVolt text and
 * ctrBvu.posvalue. DisplayVolt and bVolt raise PropertyChanged by hand so that bindings to them
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using DSPcore.lib;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// Interaction logic for batterymodule.xaml
    /// </summary>
    public partial class BatteryModule : UserControl, INotifyPropertyChanged
    {
        public DSPcore.lib.kStruct.tag_module_header moddata = new();
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Backing field for DisplayVolt. It is a plain field, not a dependency property, so
        /// changes reach bindings only through OnPropertyChanged.
        /// </summary>
        double DisplayVoltProperty;

        public static readonly DependencyProperty LowVoltProperty = DependencyProperty.Register("LowVolt", typeof(double), typeof(BatteryModule),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onVoltLowChange)));
        public double LowVolt
        {
            get { return (double)GetValue(LowVoltProperty); }
            set { SetValue(LowVoltProperty, value); }
        }
        static void onVoltLowChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule bm = obj as BatteryModule;
            if (bm is not null)
            {
                bm.LowVolt = (double)args.NewValue;
            }
        }

        public static readonly DependencyProperty HighVoltProperty = DependencyProperty.Register("HighVolt", typeof(double), typeof(BatteryModule),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onVoltHighChange)));
        public double HighVolt
        {
            get { return (double)GetValue(HighVoltProperty); }
            set { SetValue(HighVoltProperty, value); }
        }
        static void onVoltHighChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule bm = obj as BatteryModule;
            if (bm is not null)
            {
                bm.HighVolt = (double)args.NewValue;
            }
        }

        public static readonly DependencyProperty VoltProperty = DependencyProperty.Register("Volt", typeof(double), typeof(BatteryModule),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onVoltChange), null));
        public double Volt
        {
            get { return (double)GetValue(VoltProperty); }
            set { SetValue(VoltProperty, value); }
        }
        static void onVoltChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule bm = obj as BatteryModule;
            if (bm is not null)
            {
                bm.Volt = (double)args.NewValue;
            }
        }

        //LevelBlock
        public static readonly DependencyProperty LevelBlockProperty = DependencyProperty.Register("LevelBlock", typeof(int), typeof(BatteryModule),
        new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender,
        new PropertyChangedCallback(onLevelBlockChange), null));
        public int LevelBlock
        {
            get { return (int)GetValue(LevelBlockProperty); }
            set { SetValue(LevelBlockProperty, value); }
        }
        /// <summary>
        /// The default of 5 never runs this callback, so ctrBvu keeps its own block count until
        /// LevelBlock is set to a different value.
        /// </summary>
        static void onLevelBlockChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            BatteryModule bm = obj as BatteryModule;
            if (bm is not null)
            {
                bm.LevelBlock = (int)args.NewValue;
                bm.ctrBvu.BlockNumber = bm.LevelBlock;
            }
        }

        public double DisplayVolt 
        {
            get => DisplayVoltProperty;
            set 
            {
                DisplayVoltProperty = value;
                OnPropertyChanged(nameof(DisplayVolt));
            }
        }
        /// <summary>
        /// Plain auto-property: assigning it notifies nothing on its own, which is why UpdateVolt
        /// raises PropertyChanged for it right after the assignment.
        /// </summary>
        public string bVolt { get; set; } = "";
        /// <summary>
        /// moddata stays a default header here and HighVolt stays 0, so the first UpdateVolt call
        /// loads the bounds.
        /// </summary>
        public BatteryModule()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the control itself, so the voltage text binds
            // bVolt directly.
            this.DataContext = this;
        }
        public BatteryModule(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            this.DataContext = this;
            moddata = hdr;
            // Bounds are loaded at once for this header, so UpdateVolt reloads them only if the
            // high bound came back 0.
            HighVolt = DSPdata.GetDstackHighVoltage(moddata);
            LowVolt = DSPdata.GetDstackLowVoltage(moddata);
        }
        
        public void SetVolt(double volSET) 
        { 
            // An unchanged voltage does nothing, so repeated identical readings skip the
            // calculation and the redraw.
            if(volSET != Volt)
            {
                Volt = volSET;
                UpdateVolt();
            }
        }
        /// <summary>
        /// Holds the last Volt shown. UpdateVolt compares it so that a voltage change refreshes the
        /// text even when the meter value stays the same.
        /// </summary>
        double CurrentVolt = 0;
        public void UpdateVolt()
        {
            // A high bound of 0 means the bounds are not loaded yet; both bounds are then read
            // together.
            if (HighVolt == 0)
            {
                HighVolt = DSPdata.GetDstackHighVoltage(moddata);
                LowVolt = DSPdata.GetDstackLowVoltage(moddata);
            }
            double pVolt = TConvert.BatteryCalc(Volt, HighVolt, LowVolt);
            if (DisplayVolt != pVolt || CurrentVolt != Volt)
            {
                CurrentVolt = Volt;
                DisplayVolt = pVolt;
                bVolt = Volt.ToString("0.00V");
                OnPropertyChanged("bVolt");
                // The cast drops the fraction toward zero, so a meter value of 57.9 sets position
                // 57.
                ctrBvu.posvalue=(int)pVolt;
            }
        }
    }
}
