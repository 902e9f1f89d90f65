using System;
using System.ComponentModel;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// A group or aggregate that may have a tick box (a boolean value switching what it sets up
    /// on and off) and a test result. Unticked, its inputs are inactive.
    /// </summary>
    public abstract class LayoutDataCheckable : LayoutData
    {
        private readonly BooleanValue _CheckValue;
        private readonly BooleanValue _TestValue;

        protected LayoutDataCheckable(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
            : base(layoutItem, getDataValue)
        {
            _CheckValue = Lookup(getDataValue, layoutItem.CheckAccessID) as BooleanValue;
            _TestValue = Lookup(getDataValue, layoutItem.TestAccessID) as BooleanValue;
            if (_CheckValue != null)
                _CheckValue.PropertyChanged += CheckValue_PropertyChanged;
            if (_TestValue != null)
                _TestValue.PropertyChanged += TestValue_PropertyChanged;
        }

        public bool IsCheckEnabled
        {
            get { return _CheckValue != null; }
        }

        /// <summary>
        /// Without a tick box it counts as ticked; setting it sends the tick to the sensor.
        /// </summary>
        public bool IsChecked
        {
            get { return _CheckValue == null || _CheckValue.PendingValue; }
            set
            {
                if (_CheckValue == null || value == _CheckValue.PendingValue)
                    return;
                _CheckValue.PendingValue = value;
                _CheckValue.PushValueToServer();
            }
        }

        public bool IsInputInactive
        {
            get { return !IsChecked; }
        }

        /// <summary>
        /// True when the test is active and its last result failed.
        /// </summary>
        public bool IsTestFailed
        {
            get { return IsChecked && _TestValue != null && _TestValue.DataValueState == DataValueState.ServerProvidedValue && !_TestValue.ActualValue; }
        }

        private void CheckValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "PendingValue")
                return;
            FirePropertyChanged("IsChecked");
            FirePropertyChanged("IsInputInactive");
            FirePropertyChanged("IsTestFailed");
        }

        private void TestValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
                FirePropertyChanged("IsTestFailed");
        }
    }
}
