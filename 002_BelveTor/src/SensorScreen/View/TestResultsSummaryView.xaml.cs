using System.Windows.Controls;

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    /// Lists the enabled tests of the inspection's tools with their limits and results
    /// (TestResulsSummaryViewModel).
    /// </summary>
    public partial class TestResultsSummaryView : UserControl
    {
        public TestResultsSummaryView()
        {
            InitializeComponent();
        }
    }
}
