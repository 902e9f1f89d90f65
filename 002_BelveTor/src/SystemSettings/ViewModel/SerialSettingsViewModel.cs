/*
 * Wraps a sensor's four serial-port settings (baud rate, data bits, parity and stop bits) as
 * enumeration view models, but only when the controller has a sensor and reports the serial-port
 * feature.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Services;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.SystemSettings.ViewModel
{
    public class SerialSettingsViewModel : ViewModelBase
    {
        readonly ISensorController _sensorController;

        public EnumerationValueViewModel BaudRate
        {
            get;
            private set;
        }

        public EnumerationValueViewModel DataBits
        {
            get;
            private set;
        }

        public EnumerationValueViewModel ParityControl
        {
            get;
            private set;
        }

        public EnumerationValueViewModel StopBits
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays false when the controller has no sensor, because the flag is only read inside the
        /// sensor check.
        /// </summary>
        public bool SupportsFeatureSerialPort
        {
            get;
            private set;
        }

        public SerialSettingsViewModel(ISensorController sensorController)
        {
            // Fails at once on a null controller rather than later during the property reads.
            if (sensorController == null)
            {
                throw new ArgumentNullException("sensorController");
            }

            _sensorController = sensorController;

            // With no sensor, the feature flag is never read and all four settings stay null, so
            // bindings must cope with null values.
            Sensor sensor = _sensorController.Sensor;

            if (sensor != null)
            {
                SupportsFeatureSerialPort = _sensorController.FeatureFlags.SupportsFeatureSerialPort;

                if (SupportsFeatureSerialPort)
                {
                    // Each setting wraps the data value the sensor returns for its dotted key; the
                    // second constructor argument is passed as null.
                    BaudRate = new BelveTor.ViewModel.Parameters.EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Serial.BaudRate"), null);
                    DataBits = new BelveTor.ViewModel.Parameters.EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Serial.DataBits"), null);
                    ParityControl = new BelveTor.ViewModel.Parameters.EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Serial.ParityControl"), null);
                    StopBits = new BelveTor.ViewModel.Parameters.EnumerationValueViewModel(sensor.GetDataValue("Sensor.Communications.Serial.StopBits"), null);
                }
            }
        }
    }
}
