using System;
using System.ComponentModel;
using BelveTor.Languages;
using BelveTor.Model.Common;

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
        private bool _IsResultOmitted;
        private bool _IsInputInactive;
        private bool _IsResultDisabled;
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

        /// <summary>
        /// The key of the value's label text; Unassigned when no key has the value's name.
        /// </summary>
        public TextKey TextKey
        {
            get
            {
                TextKey key;
                return Enum.TryParse(TextKeyName, out key) ? key : TextKey.Unassigned;
            }
        }

        /// <summary>
        /// The kind of value, which picks its editor; Unknown for kinds no editor handles.
        /// </summary>
        public virtual BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Unknown; }
        }

        /// <summary>
        /// The number the device dictionary gives the value's object; maps name results by it.
        /// </summary>
        public int NumericID { get; set; }

        /// <summary>Set on a number, whose range the sensor limits.</summary>
        public virtual bool HasLimits
        {
            get { return false; }
        }

        /// <summary>Set on a value that holds a list of results (indexed from 1 in maps).</summary>
        public virtual bool IsList
        {
            get { return false; }
        }

        /// <summary>How the device dictionary describes the value.</summary>
        public virtual BelveTor.Model.Dictionary.DictionaryObject DictionaryObject
        {
            get { return new BelveTor.Model.Dictionary.DictionaryObject(this, null); }
        }

        /// <summary>The text shown when the value's label has no translation: its name.</summary>
        public string TextFallbackValue
        {
            get { return _TextID; }
        }

        public DataValueState DataValueState
        {
            get { return _DataValueState; }
        }

        /// <summary>
        /// True once the sensor has sent the value.
        /// </summary>
        public bool IsDataValid
        {
            get { return _DataValueState == DataValueState.ServerProvidedValue; }
        }

        /// <summary>
        /// True when the value is shown: the sensor sent it and its tool is switched on.
        /// </summary>
        public bool Visible
        {
            get { return !_IsResultOmitted && !_IsResultDisabled; }
        }

        /// <summary>
        /// Drops every handler listening to the value, for a screen that is closed.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged = null;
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
        /// Set on a value that can't be changed from here (one shown from a stored inspection);
        /// its editors ignore edits.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// The index of the tool the value belongs to; 0 for a sensor value.
        /// </summary>
        public uint InstanceIndex { get; set; }

        /// <summary>
        /// Tells apart the tools that held one index over time: a tool removed and another added
        /// in its place have different IDs.
        /// </summary>
        public int InstanceLifeTimeID { get; set; }

        /// <summary>
        /// The calibration that turns the value into the units shown; null when it has none.
        /// </summary>
        public TransformSettings CalibrationSettings { get; set; }

        /// <summary>
        /// The units the value is in, as the text key of their name.
        /// </summary>
        public TextKey UnitsTextKey { get; set; } = TextKey.GUI_UNITS_UNSPECIFIED;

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
        /// <summary>
        /// The actual and pending values whatever their type; DataValue&lt;T&gt; gives them typed.
        /// </summary>
        public object ActualValue
        {
            get { return ActualValueObject; }
        }

        public object PendingValue
        {
            get { return PendingValueObject; }
        }

        protected virtual object ActualValueObject
        {
            get { return null; }
        }

        protected virtual object PendingValueObject
        {
            get { return null; }
        }

        /// <summary>
        /// Set when the sensor sent no value for this value (a result of a tool that did not run).
        /// </summary>
        public bool IsResultOmitted
        {
            get { return _IsResultOmitted; }
            set
            {
                if (_IsResultOmitted != value)
                {
                    _IsResultOmitted = value;
                    FirePropertyChanged("IsResultOmitted");
                }
            }
        }

        /// <summary>
        /// The value the sensor sent none of, under the name the screens also use.
        /// </summary>
        public bool IsMissing
        {
            get { return _IsResultOmitted; }
        }

        /// <summary>
        /// Set when the result comes from a tool or test that is switched off.
        /// </summary>
        public bool IsResultDisabled
        {
            get { return _IsResultDisabled; }
            set
            {
                if (_IsResultDisabled != value)
                {
                    _IsResultDisabled = value;
                    FirePropertyChanged("IsResultDisabled");
                }
            }
        }

        /// <summary>
        /// Set when the input doesn't apply to the tool as it is set up now.
        /// </summary>
        public bool IsInputInactive
        {
            get { return _IsInputInactive; }
            set
            {
                if (_IsInputInactive != value)
                {
                    _IsInputInactive = value;
                    FirePropertyChanged("IsInputInactive");
                }
            }
        }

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

        public new T ActualValue
        {
            get { return _ActualValue; }
        }

        protected override object ActualValueObject
        {
            get { return _ActualValue; }
        }

        protected override object PendingValueObject
        {
            get { return _PendingValue; }
        }

        public new T PendingValue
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

        public override bool IsList
        {
            get { return typeof(System.Collections.IList).IsAssignableFrom(typeof(T)); }
        }

        public override void SetValueFromServer(string text)
        {
            T value = Parse(text);
            _ActualValue = value;
            _PendingValue = value;
            MarkServerProvided();
            IsResultOmitted = false;
            FirePropertyChanged("PendingValue");
            FirePropertyChanged("ActualValue");
        }

        protected abstract string Format(T value);

        protected abstract T Parse(string text);
    }
}
