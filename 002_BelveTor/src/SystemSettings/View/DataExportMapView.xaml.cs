using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// The data export screen's formatter page, missing data settings and map of exported values.
    /// </summary>
    public partial class DataExportMapView : UserControl
    {
        public DataExportMapView()
        {
            InitializeComponent();
        }
    }
}
