using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// The industrial protocols screen's sensor information and flex map (its rows, their results and added rows).
    /// </summary>
    public partial class IndustrialProtocolsMapView : UserControl
    {
        public IndustrialProtocolsMapView()
        {
            InitializeComponent();
        }
    }
}
