/*
 * Formats a byte count as a short size string in 1024-based units and serves as a one-way WPF
 * converter. ToMemoryString rounds the value in each unit and picks the largest unit whose rounded
 * value is above 1; Convert calls it with two decimal places.
 */
using System;
using System.Windows.Data;

namespace BelveTor.Converters
{
    class NumberToMemoryConverter : IValueConverter
    {
        private const long OneKb = 1024;
        private const long OneMb = OneKb * 1024;
        private const long OneGb = OneMb * 1024;
        private const long OneTb = OneGb * (long)1024;

        public static string ToMemoryString(long value, int decimalPlaces = 0)
        {
            // Negative counts are formatted by their magnitude with a minus sign in front.
            if (value < 0) { return "-" + ToMemoryString(-value, decimalPlaces); }

            double bytes = Math.Round((value / (1.0 * OneTb)), decimalPlaces);
            double gb = Math.Round((value / (1.0 * OneGb)), decimalPlaces);
            double mb = Math.Round((value / (1.0 * OneMb)), decimalPlaces);
            double kb = Math.Round((value / (1.0 * OneKb)), decimalPlaces);

            // The test is strictly greater than 1, so exactly 1024 bytes gives kb = 1 and falls
            // through to "1024B", while 1536 bytes gives "1.5Kb".
            if (bytes > 1)
            {
                return string.Format("{0}Tb", bytes);
            }
            if (gb > 1)
            {
                return string.Format("{0}Gb", gb);
            }
            if (mb > 1)
            {
                return string.Format("{0}Mb", mb);
            }
            if (kb > 1)
            {
                return string.Format("{0}Kb", kb);
            }

            return string.Format("{0}B", Math.Round((double)value, decimalPlaces));
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed long, because unboxing to long fails for any other
            // numeric type.
            return ToMemoryString((long)value, 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
