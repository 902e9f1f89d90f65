/*
 * A WPF user control that pairs a PasswordBox with a TextBox, which shows the password only while
 * the reveal image is held down. The typed password is mirrored into the two-way bindable
 * PasswordValue, and values set through a binding are pushed back into the PasswordBox. Each
 * change is cut to PasswordValueMaxLength and sets DoesHaveInvalidChar when any character falls
 * outside printable ASCII.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerPasswordBox.xaml
    /// </summary>
    public partial class BannerPasswordBox : UserControl
    {
        /// <summary>
        /// Default limit applied through the metadata of PasswordValueMaxLengthProperty.
        /// </summary>
        private static int Default_Password_MaxLength = 31;
        /// <summary>
        /// Inclusive bounds of printable ASCII, from space (32) to tilde (126).
        /// </summary>
        private static int ASCII_CHAR_MIN_VALUE = 32;
        private static int ASCII_CHAR_MAX_VALUE = 126;

        public static readonly DependencyProperty DoesHaveInvalidCharProperty =
            DependencyProperty.Register(nameof(DoesHaveInvalidChar), typeof(bool), typeof(BannerPasswordBox),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PasswordValueProperty =
            DependencyProperty.Register(nameof(PasswordValue), typeof(string), typeof(BannerPasswordBox),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnPasswordPropertyChanged));

        public static readonly DependencyProperty PasswordValueMaxLengthProperty =
            DependencyProperty.Register(nameof(PasswordValueMaxLength), typeof(int), typeof(BannerPasswordBox),
                new FrameworkPropertyMetadata(Default_Password_MaxLength, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordMaxLengthChanged));

        public BannerPasswordBox()
        {
            this.InitializeComponent();
            this.Loaded += BannerPasswordBox_Loaded;
            this.passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        private void BannerPasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the control with only the PasswordBox visible.
            this.textBox.Visibility = Visibility.Hidden;
        }
        

        private void ShowPasswordImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowPassword();
        }

        private void ShowPasswordImage_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            HidePassword();
        }

        /// <summary>
        /// Hiding on leave keeps the password from staying revealed when the button is released
        /// outside the image.
        /// </summary>
        private void ShowPasswordImage_MouseLeave(object sender, MouseEventArgs e)
        {
            HidePassword();
        }

        private void ShowPassword()
        {
            this.textBox.Visibility = Visibility.Visible;
            this.passwordBox.Visibility = Visibility.Hidden;
            // The text is copied only at reveal time and is not updated while shown.
            this.textBox.Text = this.passwordBox.Password;
        }

        private void HidePassword()
        {
            this.textBox.Visibility = Visibility.Hidden;
            this.passwordBox.Visibility = Visibility.Visible;
        }
        
        public bool DoesHaveInvalidChar
        {
            get
            {
                return (bool)base.GetValue(DoesHaveInvalidCharProperty);
            }
            set
            {
                base.SetValue(DoesHaveInvalidCharProperty, value);
            }
        }

        public string PasswordValue
        {
            get
            {
                return (string)base.GetValue(PasswordValueProperty);
            }
            set
            {
                base.SetValue(PasswordValueProperty, value);
            }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var myControl = d as BannerPasswordBox;
            if (myControl != null && eventArgs.Property == BannerPasswordBox.PasswordValueProperty)
            {
                var pwdBox = myControl.passwordBox;
                // Writing only when the values differ stops the loop that would follow, because
                // setting Password raises PasswordChanged, which writes PasswordValue again.
                if (pwdBox != null && pwdBox.Password != myControl.PasswordValue)
                {
                    pwdBox.Password = myControl.PasswordValue;
                }
            }
        }

        /// <summary>
        /// When PasswordValue is truncated, OnPasswordPropertyChanged pushes the shorter text back
        /// into the PasswordBox. That re-enters this handler once with the already trimmed value.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordValue = passwordBox.Password;
            // Example: pasting 40 characters with the limit at 31 keeps only the first 31.
            if (PasswordValue.Length > PasswordValueMaxLength)
            {
                // Setting MaxLength here also blocks further typing past the limit.
                passwordBox.MaxLength = PasswordValueMaxLength;
                PasswordValue = PasswordValue.Substring(0, PasswordValueMaxLength);
            }

            // The flag is recomputed on every change, so deleting the offending characters clears
            // it. For example, 'é' (233) is above 126 and sets it, while a space (32) does not.
            if (PasswordValue.Any(k => k < ASCII_CHAR_MIN_VALUE || k > ASCII_CHAR_MAX_VALUE))
            {
                DoesHaveInvalidChar = true;
            }
            else
            {
                DoesHaveInvalidChar = false;
            }

        }

        private static void OnPasswordMaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            var myControl = d as BannerPasswordBox;
            if (myControl != null && eventArgs.Property == BannerPasswordBox.PasswordValueMaxLengthProperty)
            {
                var pwdBox = myControl.passwordBox;
                if (pwdBox != null)
                {
                    // Only the PasswordBox limit changes here. A password already longer than the
                    // new limit is not trimmed until its next change.
                    pwdBox.MaxLength = myControl.PasswordValueMaxLength;
                }
            }
        }

        public int PasswordValueMaxLength
        {
            get
            {
                return (int)base.GetValue(PasswordValueMaxLengthProperty);
            }
            set
            {
                base.SetValue(PasswordValueMaxLengthProperty, value);
            }
        }
    }
}
