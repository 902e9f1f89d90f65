using System.Windows.Controls;

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    /// The connected sensor's screen; it shows a SensorScreenViewModel.
    /// </summary>
    public partial class SensorScreenView : UserControl
    {
        public SensorScreenView()
        {
            InitializeComponent();
        }
    }
}
