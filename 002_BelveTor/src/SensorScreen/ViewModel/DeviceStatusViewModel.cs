/*
 * Collects a sensor controller's digital I/O state for display. It takes the DIO_Meaning
 * enumeration set, the DIO info list and the system error value, reading each once in the
 * constructor.
 */
using System.Collections.ObjectModel;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.ViewModel;
using BelveTor.Model.Values;
using BelveTor.Services;

namespace BelveTor.SensorScreen.ViewModel
{
    public class DeviceStatusViewModel : ViewModelBase
    {
        private readonly EnumerationSet enum_DIO_Meaning;
        private readonly ObservableCollection<DIO_Info> dioInfos;
        public DeviceStatusViewModel(ISensorController controller)
        {
            // With no sensor, DioMeanings stays null.
            if (null != controller.Sensor)
            {
                enum_DIO_Meaning = controller.Sensor.Dictionary.GetEnumerationSet("DIO_Meaning");
            }
            // The ObservableCollection constructor copies the items, so later changes to
            // controller.DIO_InfoList aren't reflected here.
            dioInfos = new ObservableCollection<DIO_Info>(controller.DIO_InfoList);
            SystemError = controller.SystemErrorValue;
        }
        public EnumerationSet DioMeanings { get { return enum_DIO_Meaning; } }
        public ObservableCollection<DIO_Info> DIOInfos { get { return dioInfos; } }

        public BooleanValue SystemError { get; private set; }
    }
}
