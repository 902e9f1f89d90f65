namespace BelveTor.Emulator.View
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for EmulatorNeighborhoodView.xaml
    /// </summary>
    public partial class EmulatorNeighborhoodView
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EmulatorNeighborhoodView"/> class.
        /// </summary>
        public EmulatorNeighborhoodView()
        {
            // Builds the neighborhood grid and its scroll viewer declared in the XAML; named parts
            // exist only after this call.
            this.InitializeComponent();
        }
        #endregion
    }
}
