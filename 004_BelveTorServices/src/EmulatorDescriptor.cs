namespace BelveTor.Services
{
    /// <summary>
    /// An emulator of a sensor, run on this PC, that the session can connect to like a sensor.
    /// </summary>
    public class EmulatorDescriptor : BaseSensorDescriptor
    {
        public EmulatorDescriptor(SensorFamily sensorFamily, string deviceType)
        {
            SensorFamily = sensorFamily;
            DeviceType = deviceType;
            IsEmulator = true;
            if (sensorFamily != null)
                SeriesID = sensorFamily.SeriesID;
        }

        /// <summary>
        /// The family the emulator plays; null when it is not known.
        /// </summary>
        public SensorFamily SensorFamily { get; private set; }

        /// <summary>
        /// The model of sensor the emulator plays.
        /// </summary>
        public string DeviceType { get; private set; }
    }
}
