/*
 * A view model for a modal password prompt. Its commands close the PasswordPromptDialog passed as
 * their parameter with true or false, and ShowDialog returns that result after showing the dialog
 * over a blurred main window. The typed text stays in Password for the caller to check.
 */
using System.Linq.Expressions;
using BelveTor.Languages;
using BelveTor.Model.UserProfiles;
using BelveTor.View;
using BelveTor.Helpers;

namespace BelveTor.ViewModel
{
    public class PasswordPromptDialogViewModel : ViewModelBase
    {
        private readonly User _currentUser;
        public PasswordPromptDialogViewModel(User currentUser)
        {
            _currentUser = currentUser;
        }

        public string Password { get; set; }

        /// <summary>
        /// Only this class can assign it, and none of its members do, so it stays null.
        /// </summary>
        public TextKey? PasswordValidationMessage { get; private set; }

        public DelegateCommand<PasswordPromptDialog> PasswordDialogCancelledCommand
        {
            get
            {
                // A null parameter is ignored. Otherwise the dialog closes with false.
                return new DelegateCommand<PasswordPromptDialog>(param =>
                {
                    if (param == null)
                    {
                        return;
                    }
                    param.DialogResult = false;
                    param.Close();
                });
            }
        }

        public DelegateCommand<PasswordPromptDialog> PasswordDialogConfirmedCommand
        {
            get
            {
                // Closes with true without checking Password against any user, so checking it is
                // left to whoever reads Password afterwards.
                return new DelegateCommand<PasswordPromptDialog>(param =>
                {
                    if (param == null)
                    {
                        return;
                    }
                    param.DialogResult = true;
                    param.Close();
                });
            }
        }

        public static bool? ShowDialog(PasswordPromptDialogViewModel viewModel)
        {
            // Returns false if the delegate never assigns it. Otherwise it returns the view's
            // nullable DialogResult.
            bool? dialogResult = false;
            Invoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();
                    var view = new PasswordPromptDialog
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
