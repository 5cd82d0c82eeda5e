/*
 * Editor for one DSP channel, identified by modData through DeviceID, chindex and GroupID. Set
 * modData first, then call CtrSetup to compute chLink. The change handlers forward chLink to
 * subscribers through evnDataChange, evnLimitChange and evnEQchange, and EQ edits are sent with
 * ManageDSP.SEND_EQ before they are announced. The Update methods read the current channel state
 * from DSPdata.arrDevice at DeviceID and chindex. Lang and AFSmodule are dependency properties
 * that mark the control for re-render when they change.
 */
using System;
using System.Media;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using DSPcore;
using DSPcore.lib;

namespace DSP.Controls.Device
{
    /// <summary>
    /// Interaction logic for SAMdeviceEditor.xaml
    /// </summary>
    public partial class SAMdeviceEditor : UserControl
    {
        /// <summary>
        /// Registered with a default of language value zero, and a change callback that sends
        /// binding-driven changes through the Lang setter.
        /// </summary>
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register(
               "Lang", typeof(kStruct.Language), typeof(SAMdeviceEditor),
               new FrameworkPropertyMetadata((kStruct.Language)0, FrameworkPropertyMetadataOptions.AffectsRender,
               new PropertyChangedCallback(onLangChange)));
        public kStruct.Language Lang
        {
            get { return (kStruct.Language)this.GetValue(LangProperty); }
            set { this.SetValue(LangProperty, value); UpdateLang(); }
        }
        /// <summary>
        /// WPF calls this after the stored value changes. Setting the same value back through Lang
        /// raises no second change, so this does not recurse.
        /// </summary>
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is SAMdeviceEditor vc)
                vc.Lang = (kStruct.Language)args.NewValue;
        }

        private void UpdateLang()
        {
            _ = this.Lang;
        }

        private static readonly DependencyProperty AFSmoduleProperty = DependencyProperty.Register(
               "AFSmodule", typeof(bool), typeof(SAMdeviceEditor),
               new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.AffectsRender,
               new PropertyChangedCallback(onAFSmoduleChange)));
        public bool AFSmodule
        {
            get { return (bool)this.GetValue(AFSmoduleProperty); }
            set { }
        }
        static void onAFSmoduleChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is SAMdeviceEditor vc)
                vc.AFSmodule = (bool)args.NewValue;
        }

        /// <summary>
        /// Its DeviceID and chindex index into DSPdata.arrDevice and its OutputData, so they must
        /// be in range before any Update or change method runs.
        /// </summary>
        public kStruct.tag_module_header modData;

        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        public event ctrDataChange evnDataChange;

        public delegate void ctrEQdataChange(int[] link, int Band);
        public event ctrEQdataChange evnEQchange;

        public delegate void ctrLimiterChange(int[] link, kStruct.Limiter_Param_Type limType);
        public event ctrLimiterChange evnLimitChange;
        /// <summary>
        /// Stays null until CtrSetup runs, so the change handlers depend on CtrSetup being called
        /// first.
        /// </summary>
        public int[] chLink;

        public SAMdeviceEditor()
        {
            
            InitializeComponent();
        }
        public void CtrSetup()
        {
            chLink = ManageDSP.GetChannelLink(this.modData);
            // A GroupID above zero selects the group entry in ManageGroup.arrGroupDevice; zero or
            // below selects the single device.
            if (this.modData.GroupID > 0) // Is grouped
            {
                var mGrp = ManageGroup.arrGroupDevice[modData.GroupID];
            }
            else
            {
                var MyDevice = DSPdata.arrDevice[modData.DeviceID];
            }
        }
        public void UpdateVU()
        {
            // Dispatcher.Invoke runs synchronously on the UI thread, so a caller on another thread
            // waits until it finishes.
            if (DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].peak_limit.bypass == 1)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                }));
            }
        }
        public void UpdateData(kStruct.MODULE_TYPE updType)
        {
        }

        public void UpdateLimit(kStruct.Limiter_Param_Type limType)
        {
            if (limType == kStruct.Limiter_Param_Type.bypass)
            {
                int bypassstat = DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass;

            }
        }

        public void UpdateEQ(int Band)
        {
        }

        private void DataChange(int[] retCHlink, kStruct.MODULE_TYPE modType)
        {
         
            // An empty link has no channels to report, so subscribers are not notified.
            if (chLink.Length == 0) return;

            if (evnDataChange != null) evnDataChange(this.chLink,modType);
        }
        private void PeaklimitChange(int[] retCHlink, kStruct.Limiter_Param_Type limType)
        {
            {
                if (chLink.Length == 0) return;
                if (limType == kStruct.Limiter_Param_Type.bypass)
                {
                    int bypassstat = DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass;
                }

            }

            // The event always carries this editor's chLink, not the retCHlink argument.
            if (evnLimitChange != null) evnLimitChange(this.chLink, limType);
        }

        private void EvnChangeEQvalue(int evnBand, kStruct.EQ_CMD paraChange)
        {
            // Bands up to and including Output_EQ are sent. For example, with Output_EQ of 10,
            // band 10 goes out and band 11 is ignored.
            if (evnBand > DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ) return;
            ManageDSP.SEND_EQ(modData, evnBand, paraChange);
            if (evnEQchange != null) evnEQchange(this.chLink, evnBand);
        }
    }
}
