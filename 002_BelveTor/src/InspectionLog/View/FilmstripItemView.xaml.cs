/*
 * Code-behind for a WPF user control whose only work is loading its XAML.
 */
using System.Windows.Controls;

namespace BelveTor.InspectionLog.View
{
    public partial class FilmstripItemView : UserControl
    {
        public FilmstripItemView()
        {
            InitializeComponent();
        }
    }
}
