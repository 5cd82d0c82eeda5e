using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// The program's message box: a title, a text and the buttons of the message kind. The button
    /// pressed is left in result; closing with the header's X leaves cancel. The sign-in kind also
    /// asks for a user name and password, left in resUsername and resPassword on OK.
    /// </summary>
    public partial class frmMessageBox : Window
    {
        public ResultMessage result = ResultMessage.cancel;
        public string resUsername = "";
        public string resPassword = "";

        public frmMessageBox()
        {
            InitializeComponent();
        }

        #region Messages

        /// <summary>
        /// Sets the title, text and buttons of a message kind the program shows: the sign-in
        /// before the EQH editor, its refusal, and the join-group question.
        /// </summary>
        public void showMessage(typeMessage type)
        {
            switch (type)
            {
                case typeMessage.CONFIRM_PROGRAM: SetLogin("Confirm", "Sign in as an administrator to open this editor."); break;
                case typeMessage.UsernamePasswordError: SetMessage("Login", "The user name or password is not valid.", ResultMessage.ok); break;
                case typeMessage.JoinGroup: SetMessage("Join Group", "The device reports another group. Join it and send the group's settings to the device?", ResultMessage.ok, ResultMessage.cancel); break;
            }
        }

        /// <summary>
        /// A message of the program's own text, with an OK button.
        /// </summary>
        public void showMessage(string title, string text)
        {
            SetMessage(title, text, ResultMessage.ok);
        }

        private void SetLogin(string title, string text)
        {
            SetMessage(title, text, ResultMessage.ok, ResultMessage.cancel);
            grdLogin.Visibility = Visibility.Visible;
            FocusManager.SetFocusedElement(this, txtUsername);
        }

        /// <summary>
        /// One button per result, in the order given; the first is the default (Enter) and a
        /// cancel button answers Esc.
        /// </summary>
        private void SetMessage(string title, string text, params ResultMessage[] buttons)
        {
            Title = title;
            txtTitle.Text = title;
            txtText.Text = text;
            grdLogin.Visibility = Visibility.Collapsed;
            stkButton.Children.Clear();
            for (int i = 0; i < buttons.Length; i++)
            {
                Button cmd = new Button();
                cmd.Content = buttons[i] == ResultMessage.cancel ? "Cancel" : "OK";
                cmd.Tag = buttons[i];
                cmd.MinWidth = 70;
                cmd.Margin = new Thickness(4);
                cmd.IsDefault = i == 0;
                cmd.IsCancel = buttons[i] == ResultMessage.cancel;
                cmd.Click += cmdResult_Click;
                stkButton.Children.Add(cmd);
            }
        }

        #endregion

        private void cmdResult_Click(object sender, RoutedEventArgs e)
        {
            result = (ResultMessage)((Button)sender).Tag;
            if (result == ResultMessage.ok && grdLogin.Visibility == Visibility.Visible)
            {
                resUsername = txtUsername.Text;
                resPassword = txtPassword.Password;
            }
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
