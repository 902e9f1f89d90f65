using BelveTor.Languages;
using BelveTor.ViewModel;

namespace BelveTor.SensorNeighborhood.View
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for AbortedConnectionDialogView.xaml
    /// </summary>
    public partial class AbortedConnectionDialogView : Window
    {
        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty IPAddressProperty =
            DependencyProperty.Register("IPAddress", typeof(string), typeof(AbortedConnectionDialogView),
                                        new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ErrorCodeProperty =
                DependencyProperty.Register("ErrorCode", typeof(string), typeof(AbortedConnectionDialogView),
                                            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ErrorDescriptionProperty =
            DependencyProperty.Register("ErrorDescription", typeof(string), typeof(AbortedConnectionDialogView),
                                        new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ReasonsProperty =
                DependencyProperty.Register("Reasons", typeof(object), typeof(AbortedConnectionDialogView),
                                            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or Sets the value for the IPAddress.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return (string)GetValue(IPAddressProperty);
            }
            set
            {
                SetValue(IPAddressProperty, value);
            }
        }

        public string ErrorCode
        {
            get
            {
                return (string)GetValue(ErrorCodeProperty);
            }
            set
            {
                SetValue(ErrorCodeProperty, value);
            }
        }

        public string ErrorDescription
        {
            get
            {
                return (string)GetValue(ErrorDescriptionProperty);
            }
            set
            {
                SetValue(ErrorDescriptionProperty, value);
            }
        }

        /// <summary>
        /// The Reasons for the ConncetionFailure.
        /// </summary>
        public object Reasons
        {
            get
            {
                return GetValue(ReasonsProperty);
            }
            set
            {
                SetValue(ReasonsProperty, value);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AbortedConnectionDialogView()
        {
            // Required to initialize variables
            InitializeComponent();

            // The window is its own data context so its XAML can bind straight to these
            // properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Closes the Dialog.
        /// </summary>
        /// <param name="sender">
        /// The object responsible for the event.
        /// </param>
        /// <param name="e">
        /// The arguments applicable to this event.
        /// </param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
