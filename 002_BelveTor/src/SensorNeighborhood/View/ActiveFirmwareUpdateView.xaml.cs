using System.Windows.Controls;

namespace BelveTor.SensorNeighborhood.View
{
    /// <summary>
    /// Class which defines the visual component of the ActiveFirmwareUpdateView.
    /// </summary>
    /// \ingroup Sensor_Neighborhood
    public partial class ActiveFirmwareUpdateView : UserControl
    {
        /// <summary>
        /// A Constructor function to initializes an ActiveFirmwareUpdateView instance.
        /// </summary>
        public ActiveFirmwareUpdateView()
        {
            // InitializeComponent loads the XAML and creates its named elements; anything touching
            // those elements must come after this call.
            InitializeComponent();
        }
    }
}
