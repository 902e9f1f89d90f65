/*
 * Combines the bound booleans with AND or OR and inverts the result into a Visibility. The element
 * collapses when the combination is true and is shown otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace BelveTor.Converters
{
    /// <summary>
    /// Converts multiple booleans to a inverted visibility with AND and OR operators.
    /// </summary>
    public class MultiBoolToInverseVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A single non-bool value, such as UnsetValue from an unresolved binding, shows the
            // element.
            if (values.Any(v => !(v is bool)))
            {
                return Visibility.Visible;
            }

            // if all true -> collapsed
            if (parameter?.ToString()?.ToLowerInvariant() == "and")
            {
                // With "and", {true, false} fails All and skips the OR branch, so the element
                // stays visible. An empty array passes All and collapses the element.
                if (values.Cast<bool>().All(v => v))
                {
                    return Visibility.Collapsed;
                }
            }

            // if one true -> collapsed
            if (parameter == null || parameter?.ToString()?.ToLowerInvariant() == "or")
            {
                // Without a parameter, OR applies, so {true, false} collapses the element. Any
                // parameter text other than "and" or "or" matches neither branch and always shows
                // the element.
                if (values.Cast<bool>().Any(v => v))
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
