/*
 * Window whose constructor only loads its XAML-defined layout; it adds no fields, behavior or
 * event handling.
 */
using DSPcore.lib;
using DSP.Controls.Device;
using System.Windows;
using System.Windows.Controls;


namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmDeviceRegister.xaml
    /// </summary>
    public partial class frmDeviceRegister : Window
    {
        public frmDeviceRegister()
        {
            InitializeComponent();

        }
    }
}
