/*
 * Code-behind for a grid of calibration points. When the DataContext becomes a
 * CalibrationRWCPointGridViewModel, the view hands it a delegate so the view model can scroll
 * mappingGrid to a given point. Cells enter edit mode on a single left click, and editor TextBoxes
 * clear the dash placeholder and select their text when focused or clicked.
 */
namespace BelveTor.SystemSettings.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ViewModel;

    public partial class MultiPointsCalibrationView
    {
        public MultiPointsCalibrationView()
        {
            InitializeComponent();
            DataContextChanged += MultiPointsCalibrationView_DataContextChanged;
        }

        /// <summary>
        /// Other DataContext types are ignored, and the earlier view model keeps its delegate.
        /// </summary>
        private void MultiPointsCalibrationView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var crpgvm = DataContext as CalibrationRWCPointGridViewModel;
            if (crpgvm != null)
            {
                // Replaces any delegate the view model already held.
                crpgvm.ScrollIntoView = ScrollIntoView;
            }
        }

        public void ScrollIntoView(CalibrationRWCPointViewModel objEvent)
        {
            mappingGrid.ScrollIntoView(objEvent);
        }

        #region "Cell Editing"

        /// <summary>
        /// SelectTextBoxText compares editor text to this exact string.
        /// </summary>
        public static readonly string _OmittedString = "—";

        /// <summary>
        ///   Enter edit mode on a single click
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            EditCell(cell, e);
        }

        /// <summary>
        ///   Puts the targeted DataGridCell in edit mode
        /// </summary>
        private void EditCell(DataGridCell cell, RoutedEventArgs e)
        {
            // Cells that are already editing or read-only are left alone, so a second click
            // doesn't restart the edit.
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
            {
                return;
            }

            if (!cell.IsFocused)
            {
                cell.Focus();
            }

            Keyboard.Focus(cell);
            mappingGrid.BeginEdit(e);

            // Waits until the dispatcher has run its queued work of higher priority than
            // Background, such as building the editing template, before returning.
            cell.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectTextBoxText(sender);

            // Stop this event from occurring again if the mouse enters the cell
            // i.e. prevent selection from being overridden
            e.Handled = true;
        }

        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectTextBoxText(sender);
        }

        private void SelectTextBoxText(object sender)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            if (textBox.Text == _OmittedString)
            {
                // A placeholder becomes empty so typing starts fresh. Real values stay and are
                // selected.
                textBox.Text = "";
            }

            textBox.SelectAll();
        }

        #endregion

    }
}
