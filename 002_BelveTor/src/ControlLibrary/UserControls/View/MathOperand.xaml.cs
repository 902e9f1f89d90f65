/*
 * Code-behind for a resource dictionary that resets a list-index box's view model on bad input and
 * collects named elements from a visual tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BelveTor.ControlLibrary.CustomControls;
using BelveTor.UserControls.ViewModel;

namespace BelveTor.ControlLibrary.UserControls.View
{
    public partial class MathOperand : ResourceDictionary
    {
        public MathOperand()
        {
            InitializeComponent();
        }

        private void ListIndex_LostFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox tb = (sender as NumericTextBox);
            int index;
            bool ValidIndex = MathOperandNodeViewModel.ListIndexTextAsNumber(tb.Text, out index);

            // Empty text, text that ListIndexTextAsNumber rejects, or text containing a decimal
            // point such as "2.5" makes the view model restore its previous index.
            if ((tb.Text == null) || (tb.Text.Length == 0) || (ValidIndex == false) || (tb.Text.Contains(".") == true))
            {
                (tb.DataContext as MathOperandNodeViewModel).RevertIndexValue();
            }
        }

        public static FrameworkElement GetControlListByName(DependencyObject parent, string name,
            List<FrameworkElement> list)
        {
            if (list == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child != null)
                {
                    if (child.Name == name)
                        list.Add(child);

                    // The walk is depth-first and adds every matching descendant to list. Every
                    // path returns null, so callers read the matches from list.
                    var sibling = GetControlListByName(child, name, list);
                    if (sibling != null)
                        return sibling;
                }
            }

            return null;
        }
    }
}
