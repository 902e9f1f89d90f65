using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// An editor of a value of type T: edits of a locked value, unchanged values and values the
    /// editor doesn't accept are ignored; the others are sent to the sensor.
    /// </summary>
    public abstract class ValueViewModel<T> : ToolParameterViewModel
    {
        private readonly DataValue<T> _value;

        protected ValueViewModel(DataValue parameter)
            : base(parameter)
        {
            _value = parameter as DataValue<T>;
            if (_value == null)
                throw new InvalidOperationException(GetType().Name + " expected a " + typeof(T).Name + " value in constructor");

            Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("ParameterValue");
        }

        public T ParameterValue
        {
            get { return _value.PendingValue; }
            set
            {
                if (Parameter.IsLocked)
                    return;
                if (EqualityComparer<T>.Default.Equals(value, ParameterValue))
                    return;
                if (!Accepts(value))
                    return;

                _value.PendingValue = value;
                PushValueToServer("ParameterValue");
            }
        }

        protected virtual bool Accepts(T value)
        {
            return true;
        }
    }
}
