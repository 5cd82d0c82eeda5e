using DSPcore.lib;
using System.Windows;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Asked when a device joins a group: whether the device takes the group's data
    /// (SYSTEM_BUFFER) or the group takes the device's data (DEVICE_BUFFER). Closing with the
    /// header's X raises nothing, so the caller's default stands.
    /// </summary>
    public partial class frmGroupTransfer : Window
    {
        public delegate void TransValue(Transfer_TYPE value);
        public event TransValue evnTransValue;

        public frmGroupTransfer()
        {
            InitializeComponent();
        }

        private void Choose(Transfer_TYPE value)
        {
            if (evnTransValue != null)
                evnTransValue(value);
            Close();
        }

        private void cmdSystemBuffer_Click(object sender, RoutedEventArgs e)
        {
            Choose(Transfer_TYPE.SYSTEM_BUFFER);
        }

        private void cmdDeviceBuffer_Click(object sender, RoutedEventArgs e)
        {
            Choose(Transfer_TYPE.DEVICE_BUFFER);
        }

        private void frmHeader_evnExit()
        {
            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
    }
}
