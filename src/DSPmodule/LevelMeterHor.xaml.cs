/*
 * Horizontal level meter around ctrVU. One UpdateVU overload shows only the level. The other turns
 * on the limit display and sets the limit before the level, on every call.
 */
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
            ctrVU.isLimit = false;
            ctrVU.posvalue = vuData;
        }
        public void UpdateVU(sbyte vuData, sbyte LimitData)
        {
            ctrVU.isLimit = true;
            ctrVU.LimitValue = LimitData;
            ctrVU.posvalue = vuData;
        }
    }
}
