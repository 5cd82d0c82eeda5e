using System.Windows;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Asked when two outputs are linked: Direction 1 copies CH1's settings to CH2, 2 copies CH2's
    /// to CH1. Closing with the header's X raises nothing, and the channels stay unlinked.
    /// </summary>
    public partial class frmLink : Window
    {
        public delegate void ValueDirection(int Direction);
        public event ValueDirection evnDirection;

        public frmLink()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Names the two channels on the buttons.
        /// </summary>
        public void setCHname(string ch1, string ch2)
        {
            cmdCH1toCH2.Content = ch1 + "  to  " + ch2;
            cmdCH2toCH1.Content = ch2 + "  to  " + ch1;
        }

        private void Choose(int Direction)
        {
            if (evnDirection != null)
                evnDirection(Direction);
            Close();
        }

        private void cmdCH1toCH2_Click(object sender, RoutedEventArgs e)
        {
            Choose(1);
        }

        private void cmdCH2toCH1_Click(object sender, RoutedEventArgs e)
        {
            Choose(2);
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
