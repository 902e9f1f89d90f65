/*
 * Returns DropDownTemplate for items inside a ComboBoxItem, that is, entries in the open list.
 * Returns SelectedTemplate for the combo box's selected-item display, which has no ComboBoxItem
 * ancestor.
 */
using BelveTor.Languages;
using BelveTor.ViewModel.Parameters;
using System.Windows.Controls;
using System.Windows;

namespace BelveTor.ControlLibrary.UserControls.View
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTemplate { get; set; }
        public DataTemplate DropDownTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ComboBoxItem comboBoxItem = container.GetVisualParent<ComboBoxItem>();

            if (comboBoxItem == null)
            {
                return SelectedTemplate;
            }
            else
            {
                return DropDownTemplate;
            }
        }
    }
}
