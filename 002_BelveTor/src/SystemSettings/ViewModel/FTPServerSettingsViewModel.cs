using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The FTP server settings of the image export, for the sensor of the given context: the
    /// server's address, port, user name, password, passive mode and connection mode, read from
    /// the sensor, edited here, and applied together through the sensor's FTP settings update.
    /// </summary>
    public class FTPServerSettingsViewModel : ViewModelBase
    {
        private readonly ISensorController _sensorController;
        private readonly EnumerationValue _connectionModeValue;
        private DelegateCommand _applyCommand;

        public FTPServerSettingsViewModel(SensorContext sensorContext)
        {
            _sensorController = sensorContext.SensorController;
            ServerIPAddress = _sensorController.FTPServerIPAddress.ActualValue;
            ServerPortNumber = _sensorController.FTPServerPortNumber.ActualValue;
            ServerUserName = _sensorController.FTPServerUserName.ActualValue;
            ServerPassword = _sensorController.FTPServerPassword.ActualValue;
            ServerPassiveMode = _sensorController.FTPServerPassiveMode.ActualValue;
            _connectionModeValue = _sensorController.FTPServerConnectionMode;
            ConnectionMode = _connectionModeValue.ActualValue;
        }

        public string ServerIPAddress { get; set; }

        public int ServerPortNumber { get; set; }

        public string ServerUserName { get; set; }

        public string ServerPassword { get; set; }

        public bool ServerPassiveMode { get; set; }

        public IEnumerable<EnumerationEntry> ConnectionModes
        {
            get { return _connectionModeValue.PossibleEntries; }
        }

        public EnumerationEntry ConnectionMode { get; set; }

        /// <summary>
        /// Sends the six settings to the sensor; the connection mode goes as its place in the
        /// sensor's list of modes.
        /// </summary>
        public DelegateCommand ApplyCommand
        {
            get
            {
                return _applyCommand ?? (_applyCommand = new DelegateCommand(() =>
                    _sensorController.FTPServerSettingsUpdate(ServerIPAddress, ServerPortNumber, ServerUserName, ServerPassword, ServerPassiveMode,
                        ConnectionModes.ToList().FindIndex(entry => entry.NumericID == ConnectionMode.NumericID))));
            }
        }
    }
}
