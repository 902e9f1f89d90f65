/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace BelveTor.InspectionLog.View
{
    public partial class FilmstripFilterView : UserControl
    {
        public FilmstripFilterView()
        {
            InitializeComponent();
        }
    }
}
