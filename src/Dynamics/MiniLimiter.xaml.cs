using System.Windows;
using System.Windows.Controls;
using DSP.Controls.Themes;
using DSPcore.lib;
using static DSPcore.lib.kStruct;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// The limiter of an amplifier output strip: the peak limiter, and with LimitType TYPE3 (an
    /// amplified output) the RMS limiter beside it, switched together by the peak limiter's
    /// bypass. TYPE1 (an AUX output) has the peak limiter only. Both send their own edits.
    /// </summary>
    public partial class MiniLimiter : UserControl
    {
        private tag_module_header modData;
        private LimiterType limitType = LimiterType.TYPE1;

        public MiniLimiter()
        {
            InitializeComponent();
            ctrRms.BypassButton = false;
            LimitType = LimiterType.TYPE1;
        }

        public LimiterType LimitType
        {
            get { return limitType; }
            set
            {
                limitType = value;
                ctrPeak.rmsLink = value == LimiterType.TYPE3;
                ctrRms.Visibility = value == LimiterType.TYPE3 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// BYPASS_OFF while the limiter works.
        /// </summary>
        public kBYPASS LimitBypass
        {
            get { return (kBYPASS)ManageDSP.OutputStore(modData)[modData.chindex].peak_limit.bypass; }
        }

        public void CreateLimiter(tag_module_header hdr)
        {
            modData = hdr;
            modData.IOside = IOside.Output;
            ctrPeak.CreateLimit(modData);
            ctrRms.modData = modData;
            ThemeChange();
            UpdateLimit();
        }

        /// <summary>
        /// Shows the stored values, for the channel's current linked channels.
        /// </summary>
        public void UpdateLimit()
        {
            int[] chLink = ManageDSP.GetChannelLink(modData);
            ctrPeak.chLink = chLink;
            ctrPeak.UpdateData();
            ctrRms.UpdateLimit(chLink, Limiter_Param_Type.ALL);
        }

        public void ThemeChange()
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            ctrPeak.ThemeChange();
            ctrRms.Lang = pgmConfig.Lang;
        }
    }
}
