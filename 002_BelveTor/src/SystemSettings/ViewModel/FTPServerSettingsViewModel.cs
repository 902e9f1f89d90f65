using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The FTP server settings of the image export, for the sensor of the given context.
    /// </summary>
    public class FTPServerSettingsViewModel : ViewModelBase
    {
        public FTPServerSettingsViewModel(SensorContext sensorContext)
        {
        }
    }
}
