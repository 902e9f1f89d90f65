using BelveTor.Networking;
using BelveTor.Services;

namespace BelveTor.Model
{
    /// <summary>
    /// A sensor found on the network (or entered by hand or as a favorite), as its discovery
    /// replies describe it.
    /// </summary>
    public class SensorDescriptor : BaseSensorDescriptor
    {
        private string _Name;
        private MACAddress _MACAddress;
        private IPv4Address _SubNetMask;
        private IPv4Address _GatewayAddress;
        private ConnectionStateType _ConnectionState = ConnectionStateType.NotConnected;
        private bool _IsIncompatible;
        private bool _SecurityEnabled;
        private byte[] _LastReplyPacket;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; FirePropertyChanged("Name"); }
        }

        /// <summary>
        /// The firmware the sensor runs: its version, release type and build number.
        /// </summary>
        public string SoftwareVersion { get; set; }
        public string ReleaseType { get; set; }
        public string BuildNumber { get; set; }

        public MACAddress MACAddress
        {
            get { return _MACAddress; }
            set { _MACAddress = value; FirePropertyChanged("MACAddress"); }
        }

        public IPv4Address SubNetMask
        {
            get { return _SubNetMask; }
            set { _SubNetMask = value; FirePropertyChanged("SubNetMask"); }
        }

        public IPv4Address GatewayAddress
        {
            get { return _GatewayAddress; }
            set { _GatewayAddress = value; FirePropertyChanged("GatewayAddress"); }
        }

        public ConnectionStateType ConnectionState
        {
            get { return _ConnectionState; }
            set { _ConnectionState = value; FirePropertyChanged("ConnectionState"); }
        }

        /// <summary>
        /// The longest name the sensor takes.
        /// </summary>
        public uint MaxSensorNameLength { get; set; }

        /// <summary>
        /// The sensor runs firmware this program cannot work with.
        /// </summary>
        public bool IsIncompatible
        {
            get { return _IsIncompatible; }
            set { _IsIncompatible = value; FirePropertyChanged("IsIncompatible"); }
        }

        /// <summary>
        /// The sensor asks for a login before it lets its properties change.
        /// </summary>
        public bool SecurityEnabled
        {
            get { return _SecurityEnabled; }
            set { _SecurityEnabled = value; FirePropertyChanged("SecurityEnabled"); }
        }

        /// <summary>
        /// The sensor's last discovery reply; null until it has answered.
        /// </summary>
        public byte[] LastReplyPacket
        {
            get { return _LastReplyPacket; }
            set { _LastReplyPacket = value; FirePropertyChanged("LastReplyPacket"); }
        }

        public bool IsVESensor
        {
            get { return SeriesID == ProductFamily.BANNER_SENSOR_SERIES_VE; }
        }

        public bool IsiVuSensor
        {
            get { return SeriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU; }
        }

        /// <summary>
        /// The sensor is shutting down: it counts as unheard of until its next discovery reply.
        /// </summary>
        public void LatchShutdown()
        {
            LastReplyPacket = null;
            ConnectionState = ConnectionStateType.UnknownIPAddress;
        }

        /// <summary>
        /// The folder, below the firmware folder, holding this sensor's firmware files: its series.
        /// </summary>
        public string GetDeviceTypeDir()
        {
            return SeriesID ?? "";
        }
    }
}
