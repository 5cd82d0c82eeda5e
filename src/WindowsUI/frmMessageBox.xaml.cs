using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// The program's message box: a title, a text and the buttons of the message kind. The button
    /// pressed is left in result; closing with the header's X leaves cancel. The login kinds also
    /// ask for a user name and password, left in resUsername and resPassword on OK.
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
        /// Sets the title, text and buttons of a message kind. CustomMessage has no text of its
        /// own; showMessage(title, text) gives it one.
        /// </summary>
        public void showMessage(typeMessage type)
        {
            switch (type)
            {
                case typeMessage.ResetEQ: SetMessage("Reset EQ", "Reset every EQ band of this channel?", ResultMessage.yes, ResultMessage.no); break;
                case typeMessage.LinkChannel: SetMessage("Link Channel", "Which channel's settings go to the other?", ResultMessage.sendAB, ResultMessage.sendBA, ResultMessage.cancel); break;
                case typeMessage.WifiPassError: SetMessage("Wi-Fi", "The Wi-Fi password is wrong.", ResultMessage.ok); break;
                case typeMessage.WifiPassChange: SetMessage("Wi-Fi", "The Wi-Fi password is changed.", ResultMessage.ok); break;
                case typeMessage.WifiHostChange: SetMessage("Wi-Fi", "The Wi-Fi network is changed.", ResultMessage.ok); break;
                case typeMessage.WrongModelType: SetMessage("Load File", "The file is for another model.", ResultMessage.ok); break;
                case typeMessage.LoadInputFileError: SetMessage("Load File", "This is not an input channel file.", ResultMessage.ok); break;
                case typeMessage.LoadOutputFileError: SetMessage("Load File", "This is not an output channel file.", ResultMessage.ok); break;
                case typeMessage.Login: SetLogin("Login", "Enter your user name and password."); break;
                case typeMessage.UsernamePasswordError: SetMessage("Login", "The user name or password is not valid.", ResultMessage.ok); break;
                case typeMessage.ClientIDerror: SetMessage("Login", "This user is not registered on this PC.", ResultMessage.ok); break;
                case typeMessage.CustomMessage: SetMessage("Message", "", ResultMessage.ok); break;
                case typeMessage.ChangeNetworkInterface: SetMessage("Network", "The network interface is changed. Search the devices again.", ResultMessage.ok); break;
                case typeMessage.RegisterCodeSuccess:
                case typeMessage.RegisterCodeSuccesss: SetMessage("Register", "The register code is accepted.", ResultMessage.ok); break;
                case typeMessage.RevokeCodeSuccess: SetMessage("Register", "The register code is revoked.", ResultMessage.ok); break;
                case typeMessage.ErrorCodeInuse: SetMessage("Register", "The register code is already in use.", ResultMessage.ok); break;
                case typeMessage.ErrorRevoke: SetMessage("Register", "The register code cannot be revoked.", ResultMessage.ok); break;
                case typeMessage.ErrorMultiPCdetect: SetMessage("Network", "Another PC controls these devices.", ResultMessage.ok); break;
                case typeMessage.SavePresetSuccess: SetMessage("Preset", "The preset is saved.", ResultMessage.ok); break;
                case typeMessage.LoadPresetSuccess: SetMessage("Preset", "The preset is loaded.", ResultMessage.ok); break;
                case typeMessage.LoadPresetFail: SetMessage("Preset", "The preset cannot be loaded.", ResultMessage.ok); break;
                case typeMessage.FactoryReset: SetMessage("Factory Reset", "Reset the device to its factory settings?", ResultMessage.yes, ResultMessage.no); break;
                case typeMessage.FactoryResetSuccess: SetMessage("Factory Reset", "The device is reset.", ResultMessage.ok); break;
                case typeMessage.WrongFirmwareType: SetMessage("Firmware", "The file is not firmware for this model.", ResultMessage.ok); break;
                case typeMessage.FirmwareFileError: SetMessage("Firmware", "The firmware file cannot be read.", ResultMessage.ok); break;
                case typeMessage.UpdateFirmwareSuccess: SetMessage("Firmware", "The firmware is updated.", ResultMessage.ok); break;
                case typeMessage.UpdateFirmwareFail: SetMessage("Firmware", "The firmware update failed.", ResultMessage.ok); break;
                case typeMessage.BackupDataFail: SetMessage("Backup", "The data cannot be backed up.", ResultMessage.ok); break;
                case typeMessage.PhantomPowerON: SetMessage("Phantom Power", "Turn phantom power on?", ResultMessage.yes, ResultMessage.no); break;
                case typeMessage.JoinGroup: SetMessage("Join Group", "The device reports another group. Join it and send the group's settings to the device?", ResultMessage.ok, ResultMessage.cancel); break;
                case typeMessage.CONFIRM_PROGRAM: SetLogin("Confirm", "Sign in as an administrator to open this editor."); break;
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
        /// no or cancel button answers Esc.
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
                cmd.Content = ButtonText(buttons[i]);
                cmd.Tag = buttons[i];
                cmd.MinWidth = 70;
                cmd.Margin = new Thickness(4);
                cmd.IsDefault = i == 0;
                cmd.IsCancel = buttons[i] == ResultMessage.no || buttons[i] == ResultMessage.cancel;
                cmd.Click += cmdResult_Click;
                stkButton.Children.Add(cmd);
            }
        }

        private static string ButtonText(ResultMessage res)
        {
            switch (res)
            {
                case ResultMessage.yes: return "Yes";
                case ResultMessage.no: return "No";
                case ResultMessage.cancel: return "Cancel";
                case ResultMessage.apply: return "Apply";
                case ResultMessage.sendAB: return "A to B";
                case ResultMessage.sendBA: return "B to A";
                default: return "OK";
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
