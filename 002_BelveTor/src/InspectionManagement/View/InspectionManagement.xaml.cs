/*
 * Code-behind whose constructor only loads the InspectionManagement view's XAML markup.
 */
using System.Windows.Controls;

namespace BelveTor.InspectionManagement.View
{
    public partial class InspectionManagement
    {
        public InspectionManagement()
        {
            InitializeComponent();
        }
    }
}
