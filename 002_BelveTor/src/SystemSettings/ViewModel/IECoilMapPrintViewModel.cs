using System.Collections.Generic;
using System.Linq;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The last printed page of the industrial protocol map: the fixed (non-flex) coil map, the
    /// sensor's discrete bits with the meaning each is set to.
    /// </summary>
    public class IECoilMapPrintViewModel : ViewModelBase
    {
        public IECoilMapPrintViewModel(ISensorController sensorController)
        {
            SensorController = sensorController;
            var meanings = sensorController.Sensor == null ? null : sensorController.Sensor.Dictionary.GetEnumerationSet("DIO_Meaning");
            Rows = sensorController.DIO_InfoList.Select(dio => new KeyValuePair<int, string>(dio.IONumber,
                meanings == null ? null : meanings.Where(m => m.NumericID == dio.Definition.ActualValue.Meaning).Select(m => m.TextFallbackValue).FirstOrDefault())).ToList();
        }

        public ISensorController SensorController { get; private set; }

        /// <summary>Each discrete bit's number (Key) and meaning (Value).</summary>
        public List<KeyValuePair<int, string>> Rows { get; private set; }
    }
}
