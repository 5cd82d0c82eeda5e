namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// LevelMeterHor.xaml 的互動邏輯
    /// </summary>
    public partial class LevelMeterHor : System.Windows.Controls.UserControl
    {
        public LevelMeterHor()
        {
            InitializeComponent();
        }
        public void UpdateVU(sbyte vuData)
        {
            ctrVU.posvalue = vuData;
        }
        public void UpdateVU(sbyte vuData, sbyte LimitData)
        {
            // isLimit is only ever set here; the one-argument overload leaves it as it was.
            ctrVU.isLimit = true;
            ctrVU.LimitValue = LimitData;
            ctrVU.posvalue = vuData;
        }
    }
}
