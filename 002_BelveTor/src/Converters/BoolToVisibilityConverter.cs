/*
 * Maps a bool to Visibility: true shows the element, and false or null collapses it. ConvertBack
 * maps a Visibility back to a bool.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveTor.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            // A non-null value that is not a bool throws InvalidCastException on the cast.
            if (value != null)
                visibility = (bool)value ? Visibility.Visible : Visibility.Collapsed;
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolValue = false;
            // Hidden is not Collapsed, so it maps back to true, as Visible does. A non-Visibility
            // value gives false.
            if (value != null && value is Visibility)
                boolValue = !((Visibility)value == Visibility.Collapsed);

            return boolValue;
        }
    }
}
