using System.Windows.Controls;

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    /// The loaded inspection's last result, frame number and totals (InspectionResultsViewModel).
    /// </summary>
    public partial class InspectionResultsView : UserControl
    {
        public InspectionResultsView()
        {
            InitializeComponent();
        }
    }
}
