/*
 * Maps a bool to Visibility with the sense inverted: true collapses the element, and false or null
 * shows it. ConvertBack reverses the mapping.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveTor.Converters
{
    public class BoolToInvertVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            // A non-null value that is not a bool throws InvalidCastException on the cast.
            if (value != null)
                visibility = (bool)value ? Visibility.Collapsed : Visibility.Visible;
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolValue = false;
            // Only Collapsed maps back to true. Hidden, Visible and any non-Visibility value all
            // give false.
            if (value != null && value is Visibility)
                boolValue = (Visibility)value == Visibility.Collapsed;

            return boolValue;
        }
    }
}
