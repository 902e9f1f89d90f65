/*
 * Code-behind for a column template that undoes invalid numeric entries: when an index text box
 * loses focus with empty or non-integer text, the bound view model reverts its index value.
 */
using System.Windows;

using BelveTor.ControlLibrary.CustomControls;
using BelveTor.SystemSettings.ViewModel;

namespace BelveTor.SystemSettings.View.ColumnTemplates
{
    /// <summary>
    ///     Interaction logic for FlexMapTemplate.xaml
    /// </summary>
    public partial class FlexMapTemplate
    {
        public FlexMapTemplate()
        {
            InitializeComponent();
        }

        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var inputBox = (NumericTextBox) sender;
            int dummy;
            // Leading '#' characters are stripped before parsing, so "#12" counts as valid while
            // "", "#" or "abc" trigger the revert.
            bool valid = int.TryParse(inputBox.Text.TrimStart('#'), out dummy);

            if (inputBox.Text.Length == 0 || !valid)
                ((NodeViewModel) inputBox.DataContext).RevertIndexValue();
        }

        private void IndexTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var inputBox = (NumericTextBox) sender;
            int dummy;
            bool valid = int.TryParse(inputBox.Text.TrimStart('#'), out dummy);

            // Same check as above, but the DataContext must be a DataExportNodeViewModel.
            if (inputBox.Text.Length == 0 || !valid)
                ((DataExportNodeViewModel) inputBox.DataContext).RevertIndexValue();
        }

        private void HeaderHolder_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
