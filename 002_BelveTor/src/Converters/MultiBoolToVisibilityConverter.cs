using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace BelveTor.Converters
{
    /// <summary>
    /// Converts multiple booleans to a visibility with AND and OR operators.
    /// AND: if one false -> hidden
    /// if no operator -> AND
    /// OR:  if one true -> visible
    /// </summary>
    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool value, such as an unset binding, collapses the element.
            if (values.Any(v => !(v is bool)))
            {
                return Visibility.Collapsed;
            }

            // if one true -> visible
            if (parameter?.ToString()?.ToLowerInvariant() == "or")
            {
                if (values.Cast<bool>().Any(v => v))
                {
                    return Visibility.Visible;
                }
            }

            // if one false -> hidden
            if (parameter == null || parameter?.ToString()?.ToLowerInvariant() == "and")
            {
                // With no values at all, All is true, so the element shows.
                if (values.Cast<bool>().All(v => v))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
