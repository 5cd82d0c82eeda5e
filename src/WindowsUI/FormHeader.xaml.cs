/*
 * A WPF user control that acts as a custom window header with command buttons: minimize, maximize,
 * close, search device, and the group buttons. Each button's visibility is set through a
 * dependency property of type CMDButtonType. Every change callback calls UpdateButton, which turns
 * these values into plain bool properties and raises PropertyChanged for them. Because the control
 * is its own DataContext, bindings against it pick up the new flags. Button clicks are passed on
 * to the owner as parameterless events, and a click does nothing when no handler is attached.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

using System.Windows.Threading;
using DSP.Controls.Themes;

namespace DSP.Controls.WindowsUI
{
    public partial class FormHeader : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers receive no sender or arguments, so the owner tells commands apart only by which
        /// event it subscribed to.
        /// </summary>
        public delegate void cmdEvn();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName, a call without an argument uses the calling member's name.
        /// UpdateButton is a method rather than a property setter, so it passes each flag name
        /// explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event cmdEvn? evnMinisize;
        public event cmdEvn? evnMaximize;
        public event cmdEvn? evnExit;
        public event cmdEvn? evnSearchDevice;
        public event cmdEvn? evnAddNewGroup;
        public event cmdEvn? evnSaveGroupFile;
        public event cmdEvn? evnLoadGroupFile;


        /// <summary>
        /// These flags are ordinary auto-properties, not dependency properties, so a binding sees a
        /// change only when PropertyChanged is raised for that name. UpdateButton recomputes and
        /// announces bVisibleMax, bVisibleMin, bVisibleClose, bVisibleSearch and bVisibleGroup.
        /// </summary>
        public bool bVisibleMax { get; set; }
        public bool bVisibleMin { get; set; }
        public bool bVisibleClose { get; set; }
        public bool bVisibleSearch { get; set; }
        public bool bVisibleAddGroup { get; set; }
        public bool bVisibleSaveGroup { get; set; }
        public bool bVisibleLoadGroup { get; set; }
        public bool bVisibleGroup { get; set; }

        /// <summary>
        /// These constants equal the defaults registered in the metadata below: the three window
        /// buttons start Visible, while search and group start Hidden.
        /// </summary>
        public const CMDButtonType DefaultWindowsSize = CMDButtonType.Visible;
        public const CMDButtonType DefaultWindowsMin = CMDButtonType.Visible;
        public const CMDButtonType DefaultCloseButton = CMDButtonType.Visible;
        public const CMDButtonType DefaultCMDsearch = CMDButtonType.Hidden;
        public const CMDButtonType DefaultCMDgroup = CMDButtonType.Hidden;


        /// <summary>
        /// The Category attribute groups these properties under "cmdButton" in a designer's
        /// property grid. The orientation defaults to Horizontal.
        /// </summary>
        [Category("cmdButton")]
        public Orientation FrmButtonOrientation
        {
            get => (Orientation)GetValue(FrmButtonOrientationProperty);
            set => SetValue(FrmButtonOrientationProperty, value);
        }

        private static readonly DependencyProperty FrmButtonOrientationProperty =
            DependencyProperty.Register("FrmButtonOrientation", typeof(Orientation),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(Orientation.Horizontal,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(FrmButtonOrientationChange))
            );
        /// <summary>
        /// WPF calls this only after the effective value has changed, and it is already stored by
        /// then. Writing the same value back through the setter does not change it, so no further
        /// callback follows. UpdateButton then refreshes the visibility flags.
        /// </summary>
        private static void FrmButtonOrientationChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                frm.FrmButtonOrientation = (Orientation)args.NewValue;
                frm.UpdateButton();
            }
        }


        /// <summary>
        /// Any value except Hidden makes bVisibleMax true. For example, Visible gives true and
        /// Hidden gives false.
        /// </summary>
        [Category("cmdButton")]
        public CMDButtonType maxButton
        {
            get => (CMDButtonType)GetValue(WindowsSizeProperty);
            set => SetValue(WindowsSizeProperty, value);
        }

        private static readonly DependencyProperty WindowsSizeProperty =
            DependencyProperty.Register("maxButton", typeof(CMDButtonType),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(CMDButtonType.Visible,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(MaxButtonChange))
            );
        /// <summary>
        /// Same pattern as the orientation callback: store, then recompute all flags.
        /// </summary>
        private static void MaxButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                frm.maxButton = (CMDButtonType)args.NewValue;
                frm.UpdateButton();
            }
        }

        [Category("cmdButton")]
        public CMDButtonType minButton
        {
            get => (CMDButtonType)GetValue(WindowsMinProperty);
            set => SetValue(WindowsMinProperty, value);
        }

        private static readonly DependencyProperty WindowsMinProperty =
            DependencyProperty.Register("minButton", typeof(CMDButtonType),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(CMDButtonType.Visible,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(MinButtonChange))
            );
        private static void MinButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                frm.minButton = (CMDButtonType)args.NewValue;
                frm.UpdateButton();
            }
        }


        [Category("cmdButton")]
        public CMDButtonType closeButton
        {
            get => (CMDButtonType)GetValue(WindowsCloseProperty);
            set => SetValue(WindowsCloseProperty, value);
        }

        private static readonly DependencyProperty WindowsCloseProperty =
            DependencyProperty.Register("closeButton", typeof(CMDButtonType),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(CMDButtonType.Visible,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(CloseButtonChange))
            );
        private static void CloseButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                frm.closeButton = (CMDButtonType)args.NewValue;
                frm.UpdateButton();
            }
        }


        /// <summary>
        /// Defaults to Hidden, so the search button stays off unless the host sets another value.
        /// </summary>
        [Category("cmdButton")]
        public CMDButtonType SearchDeviceButton
        {
            get => (CMDButtonType)GetValue(CMDsearchProperty);
            set => SetValue(CMDsearchProperty, value);
        }

        private static readonly DependencyProperty CMDsearchProperty =
            DependencyProperty.Register("SearchDeviceButton", typeof(CMDButtonType),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(CMDButtonType.Hidden,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(SearchDeviceButtonChange))
            );
        private static void SearchDeviceButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                frm.SearchDeviceButton = (CMDButtonType)args.NewValue;
                frm.UpdateButton();
            }
        }

        /// <summary>
        /// Only bVisibleGroup is derived from this property.
        /// </summary>
        [Category("cmdButton")]
        public CMDButtonType GroupButton
        {
            get => (CMDButtonType)GetValue(CMDgroupProperty);
            set => SetValue(CMDgroupProperty, value);
        }

        private static readonly DependencyProperty CMDgroupProperty =
            DependencyProperty.Register("GroupButton", typeof(CMDButtonType),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(CMDButtonType.Hidden,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(GroupButtonChange))
            );
        private static void GroupButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                frm.GroupButton = (CMDButtonType)args.NewValue;
                frm.UpdateButton();
            }
        }


        /// <summary>
        /// The shared Brushes.Gray instance serves as the metadata default. A change callback never
        /// fires for a default, so sldMain keeps its own color until cmdBackground is explicitly
        /// set.
        /// </summary>
        static SolidColorBrush DefaultBackGround = Brushes.Gray;
        public static readonly DependencyProperty cmdBackgroundProperty =
            DependencyProperty.Register("cmdBackground", typeof(SolidColorBrush),
                typeof(FormHeader),
                new FrameworkPropertyMetadata(DefaultBackGround,
                    FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onBackGround))
            );

        public SolidColorBrush cmdBackground
        {
            get => (SolidColorBrush)GetValue(cmdBackgroundProperty);
            set => SetValue(cmdBackgroundProperty, value);
        }

        /// <summary>
        /// Copies only the Color into the existing sldMain brush instead of replacing the brush, so
        /// whatever uses sldMain picks up the new color. Setting cmdBackground to null makes
        /// solidColor null, and reading its Color then throws.
        /// </summary>
        private static void onBackGround(
            DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FormHeader frm)
            {
                SolidColorBrush solidColor = (SolidColorBrush)args.NewValue;
                frm.sldMain.Color = solidColor.Color;
            }
        }

        /// <summary>
        /// Setting DataContext to this lets bindings in the control resolve against its own
        /// properties. The single UpdateButton call is needed because change callbacks do not run
        /// for default values; without it every bVisible flag would stay false until some button
        /// property changed.
        /// </summary>
        public FormHeader()
        {
            InitializeComponent();
            DataContext = this;
            UpdateButton();
        }

        /// <summary>
        /// Example: with maxButton at its Visible default, bVisibleMax becomes true and
        /// "bVisibleMax" is announced. Setting maxButton to Hidden reruns this method and flips the
        /// flag to false.
        /// </summary>
        public void UpdateButton()
        {
            if (maxButton == CMDButtonType.Hidden) bVisibleMax = false;
            else bVisibleMax = true;
            OnPropertyChanged("bVisibleMax");

            if (minButton == CMDButtonType.Hidden) bVisibleMin = false;
            else bVisibleMin = true;
            OnPropertyChanged("bVisibleMin");

            if (closeButton == CMDButtonType.Hidden) bVisibleClose = false;
            else bVisibleClose = true;
            OnPropertyChanged("bVisibleClose");

            if (SearchDeviceButton == CMDButtonType.Hidden) bVisibleSearch = false;
            else bVisibleSearch = true;
            OnPropertyChanged("bVisibleSearch");

            if (GroupButton == CMDButtonType.Hidden) bVisibleGroup = false;
            else bVisibleGroup = true;
            OnPropertyChanged("bVisibleGroup");
        }

        /// <summary>
        /// Each click handler checks its event for null before invoking it, so an unsubscribed
        /// event is a no-op rather than a NullReferenceException.
        /// </summary>
        private void cmdMinisize_Click(object sender, RoutedEventArgs e)
        {
            if (evnMinisize != null) evnMinisize();
        }

        private void cmdMax_Click(object sender, RoutedEventArgs e)
        {
            if (evnMaximize != null) evnMaximize();
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            if (evnExit != null) evnExit();
        }

        private void cmdSearchDevice_Click(object sender, RoutedEventArgs e)
        {
            if (evnSearchDevice != null) evnSearchDevice();
        }

        /// <summary>
        /// The add, save and load group clicks are forwarded the same way. The host decides what
        /// each does.
        /// </summary>
        private void cmdAddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (evnAddNewGroup != null) evnAddNewGroup();
        }

        private void cmdSaveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (evnSaveGroupFile != null) evnSaveGroupFile();
        }

        private void cmdLoadGroup_Click(object sender, RoutedEventArgs e)
        {
            if (evnLoadGroupFile != null) evnLoadGroupFile();
        }

    }
}
