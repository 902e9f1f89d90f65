using System.Windows.Controls;

namespace BelveTor.SensorNeighborhood.View
{
    /// <summary>
    /// Class which defines the visual component of the favorite connection.
    /// </summary>
    /// \ingroup Sensor_Neighborhood
    public partial class FavoriteConnectionView : UserControl
    {
        /// <summary>
        /// A Constructor function to initializes a FavoriteConnectionView instance.
        /// </summary>
        public FavoriteConnectionView()
        {
            // InitializeComponent builds the XAML tree, so named controls exist only after it
            // returns; keep it as the first statement.
            InitializeComponent();
        }
    }
}
