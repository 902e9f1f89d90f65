/*
 * A view model for a modal dialog that sets a new password for one User and may also check the
 * password of the logged-on user. Editing the new or confirmed password reruns ValidatePasswords,
 * and the OK command stays disabled until the two strings are equal. On OK it checks the logged-on
 * user's password when the dialog needs it, then lets the target User change its password. Either
 * that result or a validation message is shown. ShowDialog opens the view over a blurred main
 * window and returns the view's DialogResult.
 */
using System.Linq.Expressions;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.UserProfiles;
using BelveTor.Services;
using BelveTor.Helpers;
using BelveTor.View;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BelveTor.ViewModel
{
    public class ChangePasswordDialogViewModel : ViewModelBase
    {
        private string _newPassword;
        private string _confirmedPassword;
        private TextKey? _passwordValidationMessage;
        /// <summary>
        /// _user is the account whose password changes, and _currentUser is the account whose
        /// password is checked when confirmation is needed.
        /// </summary>
        private readonly User _user;
        private readonly User _currentUser;

        public ChangePasswordDialogViewModel(User user, User currentUser)
        {
            _user = user;
            _currentUser = currentUser;
            UserName = user.Name;
            // Confirmation is needed only when the target is the current user, is not a full user
            // and already has a non-empty password. Changing another account's password, or
            // setting a first password, skips it.
            RequiresLoggedOnUsersPassword = user.IsCurrentUser && !user.IsFullUser && !string.IsNullOrEmpty(user.Password);
        }

        public TextKey? PasswordValidationMessage
        {
            get { return _passwordValidationMessage; }
            set { Set(() => PasswordValidationMessage, ref _passwordValidationMessage, value); }
        }

        public string UserName { get; private set; }

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                Set(() => NewPassword, ref _newPassword, value);
                // Validation reruns on every change to either field, so the mismatch message
                // tracks each edit.
                ValidatePasswords();
            }
        }

        /// <summary>
        /// Plain property with no change notification. When it is true, OK shows
        /// Message_PasswordCannotBeSameAsPassword instead of changing the password.
        /// </summary>
        public bool InvalidNewPassword
        {
            get;
            set;
        }

        public string ConfirmedPassword
        {
            get { return _confirmedPassword; }
            set
            {
                Set(() => ConfirmedPassword, ref _confirmedPassword, value);
                ValidatePasswords();
            }
        }

        public bool InvalidConfirmedPassword
        {
            get;
            set;
        }

        private string _loggedOnUsersPassword = string.Empty;
        public string LoggedOnUsersPassword
        {
            get { return _loggedOnUsersPassword; }
            set { Set(() => LoggedOnUsersPassword, ref _loggedOnUsersPassword, value); }
        }

        private TextKey? _loggedOnUserPasswordValidationMessage;
        public TextKey? LoggedOnUserPasswordValidationMessage
        {
            get { return _loggedOnUserPasswordValidationMessage; }
            set { Set(() => LoggedOnUserPasswordValidationMessage, ref _loggedOnUserPasswordValidationMessage, value); }
        }

        private TextKey? _newPasswordValidationMessage;
        public TextKey? NewPasswordValidationMessage
        {
            get { return _newPasswordValidationMessage; }
            set { Set(() => NewPasswordValidationMessage, ref _newPasswordValidationMessage, value); }
        }

        private bool _requiresLoggedOnUsersPassword;
        public bool RequiresLoggedOnUsersPassword
        {
            get { return _requiresLoggedOnUsersPassword; }
            set { Set(() => RequiresLoggedOnUsersPassword, ref _requiresLoggedOnUsersPassword, value); }
        }

        public DelegateCommand<ChangePasswordDialog> ChangePasswordCancelledCommand
        {
            // The dialog window arrives as the command parameter. A null parameter is ignored,
            // otherwise the dialog closes with false.
            get { return new DelegateCommand<ChangePasswordDialog>(param =>
            {
                if (param == null)
                {
                    return;
                }
                param.DialogResult = false;
                param.Close();
            });}
        }

        public DelegateCommand<ChangePasswordDialog> ChangePasswordOKCommand
        {
            get
            {
                return new DelegateCommand<ChangePasswordDialog>(param =>
                    {
                        var valid = true;

                        // valid starts true, so without the confirmation requirement the logged-on
                        // user's password is never checked.
                        if (RequiresLoggedOnUsersPassword)
                        {
                            valid = _currentUser.ValidatePassword(LoggedOnUsersPassword);
                        }
                        if (valid)
                        {
                            if (!InvalidNewPassword)
                            {
                                // DialogResult takes whatever ChangePassword returns, so a refused
                                // change closes the dialog with false rather than keeping it open.
                                param.DialogResult = _user.ChangePassword(NewPassword);
                                param.Close();
                            }
                            else
                            {
                                NewPasswordValidationMessage = TextKey.Message_PasswordCannotBeSameAsPassword;
                            }
                        }
                        else
                        {
                            LoggedOnUserPasswordValidationMessage = TextKey.Message_LogOn_WrongPassword;
                        }
                    },
                    param => NewPassword == ConfirmedPassword);
            }
        }

        /// <summary>
        /// Both messages are cleared first, so any earlier "same as password" message disappears as
        /// soon as the user edits either field. Only a mismatch sets a message again.
        /// </summary>
        private void ValidatePasswords()
        {
            PasswordValidationMessage = null;
            NewPasswordValidationMessage = null;

            if (NewPassword == ConfirmedPassword)
            {
                return;
            }

            PasswordValidationMessage = TextKey.Message_PasswordsDoNotMatch;
        }

        public static bool? ShowDialog(ChangePasswordDialogViewModel viewModel)
        {
            // Starts at false, so false is returned if the delegate never assigns it. Otherwise it
            // carries the view's nullable DialogResult, which can be null when the window closes
            // without one being set.
            bool? dialogResult = false;
            Invoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();
                    var view = new ChangePasswordDialog
                    {
                        DataContext = viewModel,
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                    view.ShowDialog();
                    dialogResult = view.DialogResult;
                }
                finally
                {
                    PopUpHelper.UnBlurParent();
                }
            });
            return dialogResult;
        } 
    }
}
