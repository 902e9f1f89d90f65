using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The first printed page of the industrial protocol map: the sensor it belongs to.
    /// </summary>
    public class IESensorInfoFixedMapPrintViewModel : ViewModelBase
    {
        public IESensorInfoFixedMapPrintViewModel(ISensorController sensorController, uint pageCount)
        {
            SensorController = sensorController;
        }

        public ISensorController SensorController { get; private set; }
    }
}
