namespace BelveTor.Emulator.View
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using BelveTor.ControlLibrary.CustomControls;

    /// <summary>
    /// Interaction logic for InspectionManagementView.xaml
    /// </summary>
    public partial class InspectionManagementView
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InspectionManagementView"/> class.
        /// </summary>
        public InspectionManagementView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handler for clicks on an EditableTextBlock inside the list; only a click on an item that
        /// is already selected switches it to edit mode, so the first click just selects.
        /// </summary>
        private void EditableTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EditableTextBlock etb = (EditableTextBlock)sender;
            // Throws if no ListViewItem ancestor exists, because ParentOfType then returns null.
            if (ParentOfType<System.Windows.Controls.ListViewItem>(etb).IsSelected)
            {
                etb.IsInEditMode = true;
            }
        }

        /// <summary>
        /// Recursive function to find the first parent of a type.
        /// </summary>
        /// <typeparam name="T">type to search for</typeparam>
        /// <param name="element">child element</param>
        /// <returns>parent element of the given type</returns>
        private static T ParentOfType<T>(DependencyObject element) where T : System.Windows.FrameworkElement
        {
            ////http://stackoverflow.com/questions/636383/wpf-treeview-selection-how-do-i-select-an-item-without-left-clicking-it

            if (element == null) return null;

            // The search starts at the parent, so the element itself is never returned even when
            // it is of type T.
            DependencyObject depObj = VisualTreeHelper.GetParent(element);
            if (depObj is T)
            {
                return depObj as T;
            }

            // Reaching the root of the visual tree ends the search with null.
            if (depObj == null)
            {
                return null;
            }

            return ParentOfType<T>(depObj);
        }
        #endregion
    }
}
