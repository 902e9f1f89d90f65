/*
 * Adds a limit check on every edit to the typed value editor, plus a summary that joins the
 * pending value to its translated units.
 */
using System;
using BelveTor.Converters;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A number setting: values outside its limits are ignored.
    /// </summary>
    public abstract class NumericValueViewModel<T> : ValueViewModel<T> where T : struct, IComparable<T>, IConvertible
    {
        private readonly NumericValue<T> _numericValue;

        protected NumericValueViewModel(DataValue parameter)
            : base(parameter)
        {
            // The base has already refused values that are not DataValue<T>; a DataValue<T> that
            // is not a NumericValue<T> fails this cast with InvalidCastException.
            _numericValue = (NumericValue<T>)parameter;
        }

        protected override bool Accepts(T value)
        {
            // A false result makes the ParameterValue setter drop the edit without sending
            // anything to the sensor.
            return _numericValue.WithinLimits(value);
        }

        public override string Summary
        {
            get { return string.Format("{0} {1}", _numericValue.PendingValue, Units); }
        }

        public override string Units
        {
            get { return LanguageConverter.ConvertTextKey(Parameter.UnitsTextKey); }
        }
    }
}
