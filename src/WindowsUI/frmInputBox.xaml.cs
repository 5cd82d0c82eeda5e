using System.Windows;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Asks for one line of text. ResultType is true when OK closed it, and ResultText then holds
    /// the text; Cancel or the header's X leave ResultType false.
    /// </summary>
    public partial class frmInputBox : Window
    {
        public bool ResultType;
        public string ResultText = "";

        /// <summary>
        /// The box starts with current, selected, under the prompt.
        /// </summary>
        public frmInputBox(string current, string title, string prompt)
        {
            InitializeComponent();
            Title = title;
            txtTitle.Text = title;
            txtPrompt.Text = prompt;
            txtInput.Text = current;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtInput.Focus();
            txtInput.SelectAll();
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            ResultText = txtInput.Text;
            ResultType = true;
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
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
