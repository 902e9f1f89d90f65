using System.Windows.Controls;

namespace BelveTor.SensorNeighborhood.View
{
    /// <summary>
    /// Class which defines the visual component of the FavoriteFirmwareUpdateView.
    /// </summary>
    /// \ingroup Sensor_Neighborhood
    public partial class FavoriteFirmwareUpdateView : UserControl
    {
        /// <summary>
        /// A Constructor function to initializes a FavoriteFirmwareUpdateView instance.
        /// </summary>
        public FavoriteFirmwareUpdateView()
        {
            // InitializeComponent creates the controls declared in XAML; code using named elements
            // has to run after this line.
            InitializeComponent();
        }
    }
}
