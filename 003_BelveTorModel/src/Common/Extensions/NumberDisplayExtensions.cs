using System.Globalization;

namespace BelveTor.Common.Extensions
{
    /// <summary>
    /// Formats numbers for display in the current culture, with a fixed number of decimals.
    /// </summary>
    public static class NumberDisplayExtensions
    {
        public static string ToStringForDisplay(this double value, GroupSeparator GroupSep = GroupSeparator.None, int Precision = 2)
        {
            string format = (GroupSep == GroupSeparator.None ? "F" : "N") + Precision.ToString(CultureInfo.InvariantCulture);
            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        public static string ToStringForDisplay(this float value, GroupSeparator GroupSep = GroupSeparator.None, int Precision = 2)
        {
            return ((double)value).ToStringForDisplay(GroupSep, Precision);
        }

        /// <summary>
        /// At most Precision decimals and no trailing zeros or group separators: 2.50 shows as 2.5.
        /// </summary>
        public static string ToStringForDisplayCompact(this float value, int Precision = 2)
        {
            return value.ToString("0." + new string('#', Precision), CultureInfo.CurrentCulture);
        }
    }
}
