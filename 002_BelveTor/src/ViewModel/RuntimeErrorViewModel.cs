/*
 * Holds a registered runtime error for a window to show, and gives that window a command that
 * closes it.
 */
using System.Windows;
using BelveTor.Model.ErrorHandling;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// Shows a runtime error the program registered: where it happened, its code and message.
    /// </summary>
    public class RuntimeErrorViewModel : ViewModelBase
    {
        public RuntimeErrorViewModel(RuntimeError error)
        {
            Error = error;
        }

        public RuntimeError Error { get; private set; }

        private DelegateCommand _closeWindowCommand;
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // The command is made on first use and then reused. It closes every open
                // application window whose DataContext is this view model, so if two windows share
                // it, both close.
                return _closeWindowCommand ?? (_closeWindowCommand = new DelegateCommand(() =>
                {
                    foreach (Window window in Application.Current.Windows)
                        if (window.DataContext == this)
                            window.Close();
                }));
            }
        }
    }
}
