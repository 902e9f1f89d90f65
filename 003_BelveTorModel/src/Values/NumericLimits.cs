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
    }
}
