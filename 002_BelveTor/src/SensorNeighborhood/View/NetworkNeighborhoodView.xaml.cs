namespace BelveTor.SensorNeighborhood.View
{
    /// <summary>
    /// Class which defines the visual component of the NetworkNeighborhood.
    /// </summary>
    public partial class NetworkNeighborhoodView
    {
        /// <summary>
        /// A Constructor function to initializes a NetworkNeighborhoodView instance.
        /// </summary>
        public NetworkNeighborhoodView()
        {
            // The XAML tree is built here, so named elements are null until this call returns.
            InitializeComponent();
        }
    }
}
