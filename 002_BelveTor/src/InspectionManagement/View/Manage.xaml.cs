/*
 * Code-behind for the Manage view that adds two list behaviours. Clicking an EditableTextBlock
 * inside an already selected ListViewItem turns on edit mode. When the view model's
 * WaitingToScroll flag is set, a selection change scrolls the new item into view once and then
 * clears the flag. ParentOfType finds the enclosing item by walking up the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelveTor.ControlLibrary.CustomControls;
using BelveTor.InspectionManagement.ViewModel;

namespace BelveTor.InspectionManagement.View
{
    public partial class Manage
    {
        public Manage()
        {
            InitializeComponent();
        }

        private void EditableTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var clickedEditableTextBlock = (EditableTextBlock)sender;
            var parentListViewItem = ParentOfType<ListViewItem>(clickedEditableTextBlock);
            // Editing starts only when the row holding the text is already selected, so clicks on
            // other rows leave the text read-only.
            if (parentListViewItem.IsSelected)
            {
                clickedEditableTextBlock.IsInEditMode = true;
            }
        }


        private static T ParentOfType<T>(DependencyObject element) where T : FrameworkElement
        {
            if (element == null)
            {
                return null;
            }

            var parent = VisualTreeHelper.GetParent(element);

            if (parent is T)
            {
                return parent as T;
            }

            // If the search reaches the tree root with no match, it returns null.
            if (parent == null) return null;


            return ParentOfType<T>(parent);
        }

        private void listManage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listManage.DataContext != null && ((InspectionManagementViewModel)listManage.DataContext).WaitingToScroll)
            {
                listManage.ScrollIntoView(listManage.SelectedItem);
                ((InspectionManagementViewModel) listManage.DataContext).WaitingToScroll = false;
            }
        }
    }
}
