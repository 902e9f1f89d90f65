/*
 * A login dialog's view model that takes a user name and password, sends them through
 * ApplicationService.Instance.AttemptLogin and closes the dialog with a true or false result. Show
 * opens the modal BannerLoginWindow bound to an instance and blurs the main window while it is
 * open. It reads ReturnValue once ShowDialog returns. The OK command runs Login, which calls
 * IsLoginSuccessful and then GetLoginResponse; that records the raw device code and token and
 * raises the user name or password error flags. Cancel, the close command and a successful login
 * all end in CloseWindow, which stores the result before closing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Services;
using BelveTor.Communications.Networking;
using BelveTor.View;


namespace BelveTor.ViewModel
{
    public class BannerLoginWindowVM : ViewModelBase
    {
        /// <summary>
        /// Initial value of MaxLengthLimit, so a new dialog allows 31 characters unless a caller
        /// sets another limit.
        /// </summary>
        private static int Default_Password_MaxLength = 31;

        public uint LoginToken { get; set; }
        /// <summary>
        /// Holds the raw code from the last AttemptLogin call, including failure codes, so callers
        /// can inspect why a login did not close the dialog.
        /// </summary>
        public uint LoginResponse { get; private set; }
        public ushort RequestID { get; set; }

        private TextKey _headerText = TextKey.BannerLoginRequired;
        public TextKey HeaderText
        {
            get { return _headerText; }
            set { Set(() => HeaderText, ref _headerText, value); }
        }

        private bool _ShowXCloseButton = true;
        public bool ShowXCloseButton
        {
            get { return _ShowXCloseButton; }
            set { Set(() => ShowXCloseButton, ref _ShowXCloseButton, value); }
        }

        private DelegateCommand _closeWindowCommand;
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // Built on first read and cached. The command parameter goes through
                // Convert.ToBoolean, so a string "True" or a bool both work.
                if (_closeWindowCommand == null)
                    _closeWindowCommand = new DelegateCommand(param => CloseWindow(Convert.ToBoolean(param)));
                return _closeWindowCommand;
            }
        }

        private bool _returnValue;
        public bool ReturnValue
        {
            get { return _returnValue; }
            set { Set(() => ReturnValue, ref _returnValue, value); }
        }

        /// <summary>
        /// ReturnValue is set before any window closes, so Show reads the final result once
        /// ShowDialog returns. The close runs on the application dispatcher, so it may be called
        /// from any thread, and it closes every open window bound to this instance.
        /// </summary>
        public void CloseWindow(bool param)
        {
            ReturnValue = param;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (Window window in System.Windows.Application.Current.Windows)
                    if (window.DataContext == this)
                        window.Close();
            });
        }

        public static bool Show(BannerLoginWindowVM viewModel)
        {
            bool retval = false;
            // retval is read after Invoke returns, so it holds the dialog result only if the
            // delegate has run by then.
            Invoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();
                    var view = new BannerLoginWindow
                    {
                        DataContext = viewModel,
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                    view.ShowDialog();
                    retval = viewModel.ReturnValue;
                }
                finally
                {
                    // In the finally block so the main window is unblurred even if creating or
                    // showing the view throws.
                    PopUpHelper.UnBlurParent();
                }
            });
            return retval;
        }

        private bool _showUserNameError;
        public bool ShowUserNameError
        {
            get { return _showUserNameError; }
            set { Set(() => ShowUserNameError, ref _showUserNameError, value); }
        }

        private bool _showPasswordError;
        public bool ShowPasswordError
        {
            get { return _showPasswordError; }
            set { Set(() => ShowPasswordError, ref _showPasswordError, value); }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { Set(() => UserName, ref _userName, value); }
        }

        private string _passwordValue;
        public string PasswordValue
        {
            get { return _passwordValue; }
            set { Set(() => PasswordValue, ref _passwordValue, value); }
        }

        /// <summary>
        /// Computed from the error flag and has no setter of its own, so GetLoginResponse raises
        /// its change notification by hand after updating the flag.
        /// </summary>
        public TextKey? UserNameValidationMessage
        {
            get
            {
                if (_showUserNameError)
                    return TextKey.Tag_UserNameNotFound;
                return null;
            }
        }

        public TextKey? PasswordValidationMessage
        {
            get
            {
                if (_showPasswordError)
                    return TextKey.Tag_Message_Password_Incorrect;
                return null;
            }
        }

        public DelegateCommand PasswordOkPressedCommand
        {
            // Each read creates a new command. CanExecuteLogin disables it while the user name is
            // null or empty.
            get { return new DelegateCommand(Login, CanExecuteLogin); }
        }

        public DelegateCommand PasswordCancelPressedCommand
        {
            get { return new DelegateCommand(Cancel); }
        }

        private void Login()
        {
            // Login repeats the CanExecute check, so an empty user name does nothing even when the
            // command is executed directly.
            if (string.IsNullOrEmpty(UserName))
            {
                return;
            }

            // When IsDiscoveryBypass is true, the || short-circuits and no login attempt reaches
            // the service. On any failure the window stays open and shows the error messages.
            if (IsDiscoveryBypass || IsLoginSuccessful(UserName, PasswordValue))
            {
                CloseWindow(true);
            }
            
        }

        private bool CanExecuteLogin()
        {
            return !string.IsNullOrEmpty(UserName);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "username"), SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "password")]
        private uint GetLoginResponse(string username, string password)
        {
            // Both flags are cleared first so an error from an earlier attempt does not remain
            // after a later one.
            ShowPasswordError = false;
            ShowUserNameError = false;

            uint token;
            var response = ApplicationService.Instance.AttemptLogin(username, password, RequestID, out token);
            // Only an invalid password or an unknown guest ID raises a flag. Any other code,
            // including ones not listed here, leaves both messages empty.
            switch ((UartResult)response)
            {
                case UartResult.CMD_OK:
                    break;

                case UartResult.CMD_LOGIN_INVALID_PASSWORD:
                    ShowPasswordError = true;
                    break;

                case UartResult.CMD_LOGIN_GUESTID_NOT_FOUND:
                    ShowUserNameError = true;
                    break;
                case UartResult.CMD_LOGIN_NO_MATCH:
                    break;
            }

                // Both notifications are raised on every attempt, so the bound messages refresh
                // whether a flag turned on or off.
                NotifyPropertyChanged(() => PasswordValidationMessage);
                NotifyPropertyChanged(() => UserNameValidationMessage);


            // The out token is stored even when the login failed.
            LoginToken = token;
            return response;
        }

        private bool IsLoginSuccessful(string username, string password)
        {

            LoginResponse = GetLoginResponse(username, password);

            // Any of these five codes counts as success and closes the dialog with true. For
            // example, CMD_ALREADY_LOGGED_IN or CMD_LOGIN_NO_MATCH closes it, while
            // CMD_LOGIN_INVALID_PASSWORD keeps it open with the password error shown.
            return LoginResponse == (uint)UartResult.CMD_OK ||
                    LoginResponse == (uint)UartResult.CMD_LOGIN_OK ||
                    LoginResponse == (uint)UartResult.CMD_ALREADY_LOGGED_IN ||
                    LoginResponse == (uint)UartResult.CMD_LOGIN_NO_MATCH ||
                    LoginResponse == (uint)UartResult.CMD_NOT_LOGGED_IN;
                                                                          
        }

        public BannerLoginWindowVM() { }


        public BaseSensorDescriptor SensorParameter { get; set; }

        private void Cancel()
        {
            CloseWindow(false);
        }

        /// <summary>
        /// Bindable limit, presumably for the password input, starting from the shared default of
        /// 31.
        /// </summary>
        private int _maxLengthLimit = Default_Password_MaxLength;
        public int MaxLengthLimit
        {
            get { return _maxLengthLimit; }
            set { Set(() => MaxLengthLimit, ref _maxLengthLimit, value); }
        }

        public bool IsDiscoveryBypass { get; set; }
    }
}
