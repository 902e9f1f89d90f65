namespace BelveTor.Common.Extensions
{
    /// <summary>
    /// How floating point values are shown: the number of places after the decimal point, as the
    /// precision settings choose it.
    /// </summary>
    public static class FloatExtensions
    {
        public static int numPlacesAfterDecimalPoint;
    }
}
