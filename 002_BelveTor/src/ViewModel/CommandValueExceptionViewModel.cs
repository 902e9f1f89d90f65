/*
 * A view model for a modal window that reports a CommandValueException, with a translated header
 * and a readable body. HeaderText looks up the failing command's name through LanguageConverter
 * and falls back to a generic header. BodyText turns a raw error code into title case when it
 * matches the command value's last error. Show creates the view bound to the model over a blurred
 * main window, and CloseWindowCommand closes it.
 */
using BelveTor.Helpers;
using BelveTor.Services;
using BelveTor.View;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using BelveTor.Converters;
using BelveTor.Languages;

namespace BelveTor.ViewModel
{
    public class CommandValueExceptionViewModel : ViewModelBase
    {
        private readonly CommandValueException _exception;

        public CommandValueExceptionViewModel(CommandValueException exception)
        {
            _exception = exception;
        }

        public string HeaderText
        {
            get
            {
                //Get the word for the header of this window
                var GetText = new LanguageConverter();
                // TKForHeader is filled by Enum.TryParse and used only when the command's
                // TextKeyName names a real TextKey member.
                TextKey TKForHeader;

                //Find the command that caused this error
                if (Enum.TryParse(_exception.CommandValue.TextKeyName, out TKForHeader))
                {
                    //converts the the TextKey to a string ready to be used.
                    var translatedCommandName = GetText.Convert(TKForHeader, typeof(string), null, Thread.CurrentThread.CurrentUICulture) as string;
                    var translatedHeaderText = GetText.Convert(TextKey.COMMAND_VALUE_EXCEPTION_HEADER_TEXT, typeof(string), null, Thread.CurrentThread.CurrentUICulture) as string;
                    // For example, if the command name translates to "Gain", the header becomes
                    // "Gain" plus a space plus the translated header text.
                    return string.Format("{0} {1}", translatedCommandName, translatedHeaderText);
                }
                else  //If we could not translate the command name, just have a generic header
                {
                    return GetText.Convert(TextKey.COMMAND_VALUE_EXCEPTION_HEADER_TEXT, typeof(string), null, Thread.CurrentThread.CurrentUICulture) as string;
                }
            }
        }

        public string BodyText
        {
            get
            {
                //See if the message is the command value's last error
                if (_exception.Message == _exception.CommandValue.LastError)
                {
                    //make the error string lower case with capital first letters

                    var textInfo = new CultureInfo("en-US", false).TextInfo;

                    //make the horrible error message with captial letters and no underscores
                    return textInfo.ToTitleCase(_exception.Message.Replace("_", " ").ToLowerInvariant());  
                }
                else return _exception.Message;
            }
        }

        private DelegateCommand _closeWindowCommand;
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // Created on first read and cached. Running it closes every open window whose
                // DataContext is this instance.
                return _closeWindowCommand ??  (_closeWindowCommand = new DelegateCommand(o =>
                                                                                                            {
                                                                                                                foreach (Window window in Application.Current.Windows)
                                                                                                                    if (window.DataContext == this)
                                                                                                                        window.Close();
                                                                                                            }));
            }
        }

        public static void Show(CommandValueException exception)
        {
            // Convenience overload that wraps the exception in a new view model.
            Show(new CommandValueExceptionViewModel(exception));
        }

        public static void Show(CommandValueExceptionViewModel viewModel)
        {
            // Unlike the other dialogs here, the work is queued with BeginInvoke, and this Show
            // has no result to hand back.
            BeginInvoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();
                    var view = new CommandValueExceptionView
                    {
                        DataContext = viewModel,
                        Owner = System.Windows.Application.Current.MainWindow,
                        Language = System.Windows.Application.Current.MainWindow.Language,
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                    };
                    view.ShowDialog();
                }
                finally
                {
                    PopUpHelper.UnBlurParent();
                }
            });
        }
    }
}
