/*
 * View model for the alert dialog shown in an AlertWindowView. The header is either a TextKey or a
 * literal string. The body is a list of objects that are turned into text through
 * LanguageConverter. The button map is keyed by TextKey. The static Show methods blur the main
 * window and open a view owned by it, with this instance as its DataContext, then hand back
 * ReturnValue. CloseWindow records an optional result and closes whichever open windows are bound
 * to this instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using BelveTor.Converters;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.View;

namespace BelveTor.ViewModel
{
    public class AlertWindowViewModel : ViewModelBase
    {
        private TextKey _headerText = TextKey.DialogBoxHeaderDefault;

        public TextKey HeaderText
        {
            get => _headerText;
            set => Set(() => HeaderText, ref _headerText, value);
        }

        private string _headerTextString;

        public string HeaderTextString
        {
            get => _headerTextString;
            set => Set(() => HeaderTextString, ref _headerTextString, value);
        }

        /// <summary>
        /// True until HeaderTextString is given a non-null value, which switches the header from
        /// the TextKey to the literal string.
        /// </summary>
        public bool IsTextKeyHeader => _headerTextString == null;

        private TextKey? _bodyText;

        public TextKey? BodyText
        {
            get => _bodyText;
            set => Set(() => BodyText, ref _bodyText, value);
        }
        /// <summary>
        /// Items can be of any type. Each one is passed through LanguageConverter when
        /// BodyTextString is read.
        /// </summary>
        private readonly List<object> _Body = new List<object>();

        public List<object> Body => _Body;

        private bool _factoryReset;

        public bool FactoryReset
        {
            get => _factoryReset;
            set => Set(() => FactoryReset, ref _factoryReset, value);
        }

        private bool _ShowXCloseButton;

        public bool ShowXCloseButton
        {
            get => _ShowXCloseButton;
            set => Set(() => ShowXCloseButton, ref _ShowXCloseButton, value);
        }

        private bool _factoryResetOption;

        public bool FactoryResetOption
        {
            get => _factoryResetOption;
            set => Set(() => FactoryResetOption, ref _factoryResetOption, value);
        }

        private bool _showImage = true;

        public bool ShowImage
        {
            get => _showImage;
            set
            {
                _showImage = value;
                NotifyPropertyChanged("ShowImage");
            }
        }

        public string BodyTextString
        {
            get
            {
                // Converted items are concatenated with no separator. An item whose conversion is
                // not a string appends nothing, because the `as` cast yields null.
                var sb = new StringBuilder();
                var converter = new LanguageConverter();
                foreach(object o in Body)
                {
                    var str = converter.Convert(o, typeof(string), null, Thread.CurrentThread.CurrentUICulture) as string;
                    sb.Append(str);
                }
                return sb.ToString();
            }
            set
            {
                // Replaces every existing body item with the single value, which is converted
                // again on the next read.
                Body.Clear();
                Body.Add(value);
            }
        }

        private Dictionary<TextKey, object> _buttons;

        public Dictionary<TextKey, object> Buttons
        {
            get => _buttons;
            set
            {
                Set(() => Buttons, ref _buttons, value);
            }
        }

        /// <summary>
        /// Each instance loads the default alert icon from the embedded resource stream when it is
        /// constructed.
        /// </summary>
        private ImageSource _imageSource = System.Windows.Media.Imaging.BitmapFrame.Create(Resource.GetStream("Images/AlertIcon.png"));

        public ImageSource ImageSource
        {
            get => _imageSource;
            set => Set(() => ImageSource, ref _imageSource, value);
        }

        private object _returnValue;

        public object ReturnValue
        {
            get => _returnValue;
            set => Set(() => ReturnValue, ref _returnValue, value);
        }

        public AlertWindowViewModel(bool showIndicator = false)
        {
            _buttons = new Dictionary<TextKey, object>();
            // With showIndicator set, the dialog gets no buttons and no X button, so closing it is
            // left to code that calls CloseWindow. Otherwise it gets one close button mapped to
            // null, and the X button is shown.
            if (showIndicator)
            {
                ShowXCloseButton = false;
            }
            else
            {
                _buttons.Add(TextKey.CloseButton_CloseDialogBox, null);
                ShowXCloseButton = true;
            }
        }

        private DelegateCommand _closeWindowCommand;
        public DelegateCommand CloseWindowCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if(_closeWindowCommand == null)
                {
                    _closeWindowCommand = new DelegateCommand(param => 
                    {
                        CloseWindow(param);
                    }
                    );
                }
                return _closeWindowCommand;
            }
        }

        public void CloseWindow(object param = null)
        {
            // A null parameter does not overwrite ReturnValue, so a value stored earlier survives.
            // For example, a button mapped to null leaves ReturnValue null unless something else
            // set it.
            if (param != null)
                ReturnValue = param;
            
            // Runs on the UI dispatcher so it can be called from any thread. Every open window
            // whose DataContext is this instance is closed.
            Application.Current.Dispatcher.Invoke(() => 
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.DataContext == this)
                        window.Close();
                }
            });
        }

        public static object Show(TextKey message, TextKey header = TextKey.DialogBoxHeaderDefault, Dictionary<TextKey, object> buttons = null, ImageSource imageSource = null)
        {
            // Without a button map, the dialog gets a single close button mapped to null, so Show
            // returns null.
            if(buttons == null)
            {
                buttons = new Dictionary<TextKey, object>();
                buttons.Add(TextKey.CloseButton_CloseDialogBox, null);
            }
            // The constructor already adds a default close button, but that dictionary is then
            // replaced wholesale by the Buttons assignment.
            AlertWindowViewModel viewModel = new AlertWindowViewModel()
            {
                BodyText = message,
                HeaderText = header,
                Buttons = buttons
            };
            var retval = Show(viewModel);

            return retval;
        }

        public static object Show(AlertWindowViewModel viewModel)
        {
            object retval = null;
            Invoke(() =>
            {
                try
                {
                    // Blurring comes first. Unblurring sits in finally, so the blur is removed
                    // even if creating or showing the window throws.
                    PopUpHelper.BlurParent();

                    var window = new AlertWindowView() { DataContext = viewModel, Owner = System.Windows.Application.Current.MainWindow };
                    // ShowDialog blocks until the window closes, so ReturnValue read next holds
                    // whatever CloseWindow stored.
                    window.ShowDialog();
                    retval = viewModel.ReturnValue;
                }
                finally
                {
                    PopUpHelper.UnBlurParent();
                }
            });

            return retval;
        }

        public static object ShowAndNoBlocking(AlertWindowViewModel viewModel)
        {
            object retval = null;
            Invoke(() =>
            {
                try
                {
                    PopUpHelper.BlurParent();

                    var window = new AlertWindowView() { DataContext = viewModel, Owner = System.Windows.Application.Current.MainWindow };
                    // Show returns at once, so retval is whatever ReturnValue holds at opening,
                    // not a later choice. The finally block also unblurs while the window is still
                    // open.
                    window.Show();
                    retval = viewModel.ReturnValue;
                }
                finally
                {
                    PopUpHelper.UnBlurParent();
                }
            });

            return retval;
        }
    }
}
