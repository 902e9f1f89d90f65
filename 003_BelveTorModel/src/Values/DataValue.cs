using System;
using System.ComponentModel;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One named value of the sensor's device dictionary (for example
    /// "Sensor.Communications.Channels.DataExport.PortNumber"). The actual value is the one the
    /// sensor last reported; the pending value is what the client wants it to become. Pulls and
    /// pushes go through the request handler the value was given, one at a time; the sensor's
    /// answer updates the actual value and raises ClientRequestCompleted.
    /// </summary>
    public abstract class DataValue : INotifyPropertyChanged
    {
        private readonly string _TextID;
        private DataValueState _DataValueState = DataValueState.Uninitialized;
        private volatile bool _IsRequestPending;
        private string _LastError;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ClientRequestCompletedEventArgs> ClientRequestCompleted;

        protected DataValue(string textID)
        {
            _TextID = textID;
        }

        public string TextID
        {
            get { return _TextID; }
        }

        /// <summary>
        /// The dictionary name written as a text key name: "Sensor.System.Reboot" gives
        /// "Sensor_System_Reboot".
        /// </summary>
        public string TextKeyName
        {
            get { return _TextID.Replace('.', '_'); }
        }

        public DataValueState DataValueState
        {
            get { return _DataValueState; }
        }

        public bool IsRequestPending
        {
            get { return _IsRequestPending; }
        }

        /// <summary>
        /// The sensor's error text for the last request it refused; null after a request it
        /// accepted.
        /// </summary>
        public string LastError
        {
            get { return _LastError; }
        }

        /// <summary>
        /// Where pulls, pushes and command executions are sent; set when the value is taken into
        /// a sensor's tree.
        /// </summary>
        public IDataValueRequestHandler RequestHandler { get; set; }

        public void PullValueFromServer()
        {
            SendRequest(DataValueRequestType.Pull);
        }

        public void PushValueToServer()
        {
            SendRequest(DataValueRequestType.Push);
        }

        protected void SendRequest(DataValueRequestType requestType)
        {
            if (RequestHandler == null)
            {
                throw new InvalidOperationException("No request handler for " + _TextID);
            }
            _IsRequestPending = true;
            FirePropertyChanged("IsRequestPending");
            RequestHandler.EnqueueRequest(this, requestType);
        }

        /// <summary>
        /// The pending value as the text sent to the sensor.
        /// </summary>
        public abstract string PendingValueText { get; }

        /// <summary>
        /// Takes the sensor's text for this value as the actual (and pending) value.
        /// </summary>
        public abstract void SetValueFromServer(string text);

        /// <summary>
        /// Called by the request handler when the sensor has answered a request for this value:
        /// error is the sensor's refusal text, or null; payload is the reported value, if any.
        /// </summary>
        public void CompleteRequest(string error, string payload)
        {
            _LastError = error;
            if (error == null)
            {
                if (payload != null)
                {
                    SetValueFromServer(payload);
                }
                else
                {
                    _DataValueState = DataValueState.ServerProvidedValue;
                }
            }
            _IsRequestPending = false;
            FirePropertyChanged("IsRequestPending");
            EventHandler<ClientRequestCompletedEventArgs> handler = ClientRequestCompleted;
            if (handler != null)
            {
                handler(this, new ClientRequestCompletedEventArgs(error == null ? _DataValueState : DataValueState.Unknown));
            }
        }

        protected void MarkServerProvided()
        {
            _DataValueState = DataValueState.ServerProvidedValue;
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

    /// <summary>
    /// A data value whose actual and pending values are of type T.
    /// </summary>
    public abstract class DataValue<T> : DataValue, IDataValue<T>
    {
        private T _ActualValue;
        private T _PendingValue;

        protected DataValue(string textID) : base(textID)
        {
        }

        public T ActualValue
        {
            get { return _ActualValue; }
        }

        public T PendingValue
        {
            get { return _PendingValue; }
            set
            {
                _PendingValue = value;
                FirePropertyChanged("PendingValue");
            }
        }

        public override string PendingValueText
        {
            get { return Format(_PendingValue); }
        }

        public override void SetValueFromServer(string text)
        {
            T value = Parse(text);
            _ActualValue = value;
            _PendingValue = value;
            MarkServerProvided();
            FirePropertyChanged("PendingValue");
            FirePropertyChanged("ActualValue");
        }

        protected abstract string Format(T value);

        protected abstract T Parse(string text);
    }
}
