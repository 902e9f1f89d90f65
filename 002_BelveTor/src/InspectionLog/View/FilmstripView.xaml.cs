using System.Linq;
using System.Windows.Controls;
using BelveTor.InspectionLog.ViewModel;

namespace BelveTor.InspectionLog.View
{
    public partial class FilmstripView : UserControl
    {
        public FilmstripView()
        {
            // Loads the filmstrip layout and bindings. Skipping it leaves an empty control with no
            // content.
            InitializeComponent();
        }

        /// <summary>
        /// The list's selected items go to the view model, which saves or clears them.
        /// </summary>
        private void FilmstripListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var filmstrip = DataContext as FilmstripViewModel;
            if (filmstrip != null)
            {
                filmstrip.SelectedObjects = _FilmstripListBox.SelectedItems.Cast<object>().ToList();
            }
        }
    }
}
