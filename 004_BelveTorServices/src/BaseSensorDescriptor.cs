using System.ComponentModel;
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

        public IPv4Address IPAddress { get; set; }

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
