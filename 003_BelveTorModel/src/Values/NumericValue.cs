using System;
using System.Globalization;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A number with the range the sensor accepts for it; the whole range of its type until the
    /// dictionary narrows it.
    /// </summary>
    public abstract class NumericValue<T> : DataValue<T> where T : struct, IComparable<T>, IConvertible
    {
        protected NumericValue(string textID, T minValue, T maxValue) : base(textID)
        {
            Limits = new NumericLimits<T>(minValue, maxValue);
        }

        public NumericLimits<T> Limits { get; set; }

        public override bool HasLimits
        {
            get { return Limits != null; }
        }

        public bool WithinLimits(T value)
        {
            return value.CompareTo(Limits.MinValue) >= 0 && value.CompareTo(Limits.MaxValue) <= 0;
        }

        protected override string Format(T value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override T Parse(string text)
        {
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
