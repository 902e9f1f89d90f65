/*
 * Chooses an item template for a combo box by walking up the visual tree from the item's
 * presenter: content hosted inside a ComboBoxItem is in the open drop-down list, anything else is
 * the closed selection box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveTor.Helpers
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate DropDownTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var itemContainer = (ContentPresenter)container;
            while (container != null)
            {
                // GetParent returns null at the tree root, which ends the loop.
                container = VisualTreeHelper.GetParent(container);
                if (container is System.Windows.Controls.ComboBoxItem)
                    return (DataTemplate)itemContainer.FindResource("DropDownOpenedTemplate");
            }
            return (DataTemplate)itemContainer.FindResource("DropDownClosedTemplate");
        }
    }
}
