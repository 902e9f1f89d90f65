using System;
using System.ComponentModel;
using BelveTor.Common.WPF;
using BelveTor.Networking;

namespace BelveTor.Services
{
    /// <summary>
    /// A sensor (or emulator) the session can connect to, and its connection state.
    /// </summary>
    public class BaseSensorDescriptor : INotifyPropertyChanged
    {
        private bool _IsConnected;
        private bool _IsConnecting;
        private string _LoginName = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        private IPv4Address _IPAddress;
        private string _SeriesID;

        public IPv4Address IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; FirePropertyChanged("IPAddress"); }
        }

        /// <summary>
        /// The sensor series (ProductFamily.BANNER_SENSOR_SERIES_VE, ...).
        /// </summary>
        public string SeriesID
        {
            get { return _SeriesID; }
            set { _SeriesID = value; FirePropertyChanged("SeriesID"); }
        }

        /// <summary>
        /// What the next login to the sensor is for (StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT, ...).
        /// </summary>
        public ushort RequestId { get; set; }

        public bool IsEmulator { get; set; }

        public bool IsConnected
        {
            get { return _IsConnected; }
            set { _IsConnected = value; FirePropertyChanged("IsConnected"); }
        }

        public bool IsConnecting
        {
            get { return _IsConnecting; }
            set { _IsConnecting = value; FirePropertyChanged("IsConnecting"); }
        }

        private ProgressCompositeVM _BackupRestoreProgress;

        /// <summary>
        /// The progress of the backup or restore running on the sensor; null when none runs.
        /// </summary>
        public ProgressCompositeVM BackupRestoreProgress
        {
            get { return _BackupRestoreProgress; }
            set { _BackupRestoreProgress = value; FirePropertyChanged("BackupRestoreProgress"); }
        }

        /// <summary>
        /// The name offered for a backup of the sensor: its address and the day, e.g.
        /// "192.168.0.1 2026-12-13".
        /// </summary>
        public string DefaultFileName()
        {
            return (IPAddress == null ? "" : IPAddress.Text + " ") + DateTime.Now.ToString("yyyy-MM-dd");
        }

        public string LoginName
        {
            get { return _LoginName; }
            set { _LoginName = value; FirePropertyChanged("LoginName"); }
        }

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
