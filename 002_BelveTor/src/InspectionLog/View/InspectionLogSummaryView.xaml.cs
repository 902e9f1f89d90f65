/*
 * Code-behind for a WPF user control, with no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace BelveTor.InspectionLog.View
{
    public partial class InspectionLogSummaryView : UserControl
    {
        public InspectionLogSummaryView()
        {
            InitializeComponent();
        }
    }
}
