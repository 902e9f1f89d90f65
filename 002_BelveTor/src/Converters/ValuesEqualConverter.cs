/*
 * Reports whether every value in a WPF MultiBinding is equal.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BelveTor.Converters
{
    /// <summary>
    /// Takes multiple values and returns true if all of them are equal.
    /// </summary>
    public class ValuesEqualConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty set leaves the target unchanged through Binding.DoNothing. All nulls count
            // as equal, and a mix of null and non-null values counts as unequal.
            if (!values.Any()) 
                return Binding.DoNothing;

            if (values.All(v => v == null))
                return true;
            if (values.Any(v => v == null))
                return false;

            var firstValue = values.First();

            // The comparison uses the first value's Equals, so a boxed 1 and 1L differ, because
            // Int32.Equals(object) is false for an Int64.
            return values.All(v => firstValue.Equals(v));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
