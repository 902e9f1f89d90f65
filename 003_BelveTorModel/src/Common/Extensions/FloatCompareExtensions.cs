using System;

namespace BelveTor.Common.Extensions
{
    public static class FloatCompareExtensions
    {
        /// <summary>
        /// Compares two numbers as the sensor's processor does in single precision: numbers within
        /// one part in a million of each other count as equal. Below zero, zero or above zero as
        /// value is less than, equal to or greater than other.
        /// </summary>
        public static int FloatCompare_EmulateDSP(this float value, float other)
        {
            float tolerance = 1e-6f * Math.Max(1f, Math.Max(Math.Abs(value), Math.Abs(other)));
            if (Math.Abs(value - other) <= tolerance)
            {
                return 0;
            }
            return value < other ? -1 : 1;
        }
    }
}
