using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelveTor.ControlLibrary.CustomControls
{
    /// <summary>
    /// What a NumericTextBox lets the user type: numbers with a decimal separator, or whole numbers.
    /// </summary>
    public enum NumericInputType
    {
        Decimal,
        FullInteger
    }

    /// <summary>
    /// Text box that lets the user type or paste only digits, a minus sign and, for Decimal input,
    /// the culture's decimal separator. Text set from code or a binding is not filtered.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(NumericInputType),
                                                            typeof(NumericTextBox), new FrameworkPropertyMetadata(NumericInputType.Decimal));

        public NumericInputType InputType
        {
            get { return (NumericInputType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        public NumericTextBox()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!IsNumericInput(e.Text))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // A space raises no text input event, so it is refused here.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text == null || !IsNumericInput(text))
            {
                e.CancelCommand();
            }
        }

        private bool IsNumericInput(string text)
        {
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return text.All(c => char.IsDigit(c) || c == '-'
                || (InputType == NumericInputType.Decimal && decimalSeparator.IndexOf(c) >= 0));
        }
    }
}
