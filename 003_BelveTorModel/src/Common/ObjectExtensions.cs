/*
 * Null tests written as extension methods, so they work even on a null reference.
 */
namespace BelveTor.Common
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }
    }
}
