using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The last printed page of the industrial protocol map: the fixed (non-flex) coil map.
    /// </summary>
    public class IECoilMapPrintViewModel : ViewModelBase
    {
        public IECoilMapPrintViewModel(ISensorController sensorController)
        {
            SensorController = sensorController;
        }

        public ISensorController SensorController { get; private set; }
    }
}
