using System.Windows.Controls;

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    /// The sensor's system error and the state of its discrete I/O (DeviceStatusViewModel).
    /// </summary>
    public partial class DeviceStatusView : UserControl
    {
        public DeviceStatusView()
        {
            InitializeComponent();
        }
    }
}
