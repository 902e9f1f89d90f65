/*
 * Edits an unsigned 16-bit parameter. A new value is accepted only when it passes the value's own
 * limits and an optional caller-supplied check. The value is shown together with its translated
 * units.
 */
using System;
using System.Linq;
using BelveTor.Common.WeakEvents;
using BelveTor.Converters;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
  public class Uint16ValueViewModel : ToolParameterViewModel
  {
    private Uint16Value _uint16Value;
    private Func<ushort, bool> _fnAcceptValue;

		/// <summary>
		/// fnAcceptValue is an optional extra filter; when it is null, only the value's limits
		/// apply.
		/// </summary>
		public Uint16ValueViewModel(DataValue parameter, Func<ushort, bool>fnAcceptValue = null)
      : base(parameter)
    {
			_uint16Value = parameter as Uint16Value;
			_fnAcceptValue = fnAcceptValue;
			if (_uint16Value == null)
        throw new InvalidOperationException("Uint16ValueViewModel expected Uint16Value in contructor");

      //Subscribe to the events of the data packet
      Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
    }

    /// <summary>
    /// Event Handler to process event from Data Packet to update the View Model properties
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Parameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      NotifyPropertyChanged(() => ParameterValue);
    }

		public ushort ParameterValue
		{
			get { return _uint16Value.PendingValue; }
			set
			{
				// Rejections are checked in order: a locked parameter, an unchanged value, a value
				// out of limits, then a refusal by fnAcceptValue. Any of them returns without
				// storing or pushing.
				if (Parameter.IsLocked)
					return;

				if (value == ParameterValue)
					return;

				if (!_uint16Value.WithinLimits(value)) return;
				if (_fnAcceptValue != null && _fnAcceptValue(value) == false) return;

				_uint16Value.PendingValue = value;
				PushValueToServer("ParameterValue");
			}
		}

    public override string Summary
    {
			// For instance, a pending value of 120 with units "ms" reads "120 ms".
			get { return string.Format("{0} {1}", _uint16Value.PendingValue, Units); }
    }

    public override string Units
    {
      // The units text is looked up from the parameter's unit text key through the language
      // converter.
      get { return LanguageConverter.ConvertTextKey(Parameter.UnitsTextKey); }
    }

  }
}
