/*
 * Splits a dotted IPv4 string into four octet strings for display and joins edited octets back
 * into one address. Convert and ConvertBack share four instance fields that cache the latest text
 * for each position, chosen by the converter parameter. ConvertBack rebuilds the whole address
 * from all four fields, so the same instance must serve every part, and each position needs a
 * Convert or ConvertBack call before the joined string is complete.
 */
using System;
using System.Windows.Data;

namespace BelveTor.Converters
{
    public class IPv4AddressConverter : IValueConverter
    {
        /// <summary>
        /// Cached text for each octet position; ConvertBack relies on the other three still holding
        /// earlier values.
        /// </summary>
        private string  value0;
        private string  value1;
        private string  value2;
        private string  value3;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return string.Empty;
            // Missing parts of a short address show as empty boxes.
            var values = ((string)value + "...").Split('.');
            if (parameter.ToString() == "first")
            {
                value0 = values[0];
                return values[0];
            }
            else if (parameter.ToString() == "second")
            {
                value1 = values[1];
                return values[1];
            }
            else if (parameter.ToString() == "third")
            {
                value2 = values[2];
                return values[2];
            }
            else if (parameter.ToString() == "forth")
            {
                value3 = values[3];
                return values[3];
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val;
            var tvalue = value.ToString();

            // Text that is not a whole number from 0 to 255, such as "300" or "ab", is stored as
            // "0".
            if (Int32.TryParse(value.ToString(), out val))
            {
                if (val < 0 || val > 255)
                {
                    tvalue = "0";
                }
            }
            else
            {
                tvalue = "0";
            }

            if (parameter.ToString() == "first")
            {
                value0 = tvalue;
            }
            else if (parameter.ToString() == "second")
            {
                value1 = tvalue;
            }
            else if (parameter.ToString() == "third")
            {
                value2 = tvalue;
            }
            else if (parameter.ToString() == "forth")
            {
                value3 = tvalue;
            }
            return string.Format("{0}.{1}.{2}.{3}", value0, value1, value2, value3);
        }
    }
}
