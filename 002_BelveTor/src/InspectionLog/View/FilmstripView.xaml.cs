using System.Windows.Controls;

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
    }
}
