/*
 * Code-behind for a WPF user control that adds nothing beyond its XAML markup.
 */
using System.Windows.Controls;

namespace BelveTor.InspectionLog.View
{
    public partial class InspectionLogView : UserControl
    {
        public InspectionLogView()
        {
            InitializeComponent();
        }
    }
}
