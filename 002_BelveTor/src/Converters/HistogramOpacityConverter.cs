/*
 * Gives a histogram element a dimmed opacity when an int position lies outside a current minimum
 * and maximum. Otherwise it returns UnsetValue, so the MultiBinding falls back to its
 * FallbackValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveTor.Converters
{
    public class HistogramOpacityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // ConverterParameter sets the dimmed opacity and is parsed with the invariant culture,
            // so "0.3" reads the same in every locale. Without a parameter the opacity is 0.5, and
            // a non-numeric parameter throws FormatException.
            double defaultValue = parameter == null ? 0.5 : double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);

            if (values == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // A missing or wrongly typed input yields UnsetValue rather than an opacity.
            if (!(values[0] is int))
            {
                return DependencyProperty.UnsetValue;
            }

            if (!(values[1] is double) || !(values[2] is double))
            {
                return DependencyProperty.UnsetValue;
            }

            int sliderValue      = (int)values[0];
            double currentMinPos = (double)values[1];
            double currentMaxPos = (double)values[2];

            // Both bounds are inclusive: with a minimum of 5 and a maximum of 10, positions 5 and
            // 10 count as in range, while 3 gets the dimmed opacity.
            if (sliderValue < currentMinPos || sliderValue > currentMaxPos)
            {
                return defaultValue;
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Returns null, so nothing is written back to the sources.
            return null;
        }
    }
}
