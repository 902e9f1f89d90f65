namespace BelveTor.Model.Values
{
    /// <summary>
    /// The smallest and largest value a number may take.
    /// </summary>
    public class NumericLimits<T>
    {
        public NumericLimits(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; private set; }

        public T MaxValue { get; private set; }

        /// <summary>The step a value is changed by; the default of T when the sensor gives none.</summary>
        public T Step { get; set; }
    }
}
