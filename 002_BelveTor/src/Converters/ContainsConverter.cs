/*
 * Reports whether the first bound value equals any later value, or any element of a later value
 * that is a collection. When the first value is null, it looks for a null later value or a null
 * element instead. Conversion back is not supported.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BelveTor.Converters
{
    public class ContainsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Reading values[0] needs at least one bound value, so an empty array throws.
            object contained = values[0];
            if (contained != null)
            {
                foreach (object o in values.Skip(1))
                {
                    // The whole value is compared before its elements. For example, with values
                    // {2, 5, [1, 2]}, the 5 fails, then 2 is found inside the array and the result
                    // is true.
                    if (contained.Equals(o))
                    {
                        return true;
                    }

                    if (o != null)
                    {
                        // A string is IEnumerable too, so a char first value also matches a
                        // character inside a later string.
                        if (o is IEnumerable)
                        {
                            foreach (object o2 in (IEnumerable)o)
                            {
                                if (contained.Equals(o2))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Equals cannot be called on a null first value, so this branch tests each later
                // value and element against null directly.
                foreach (object o in values.Skip(1))
                {
                    if (o == null)
                        return true;

                    if (o != null)
                    {
                        if (o is IEnumerable)
                        {
                            foreach (object o2 in (IEnumerable)o)
                            {
                                if (o2 == null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when nothing matches, including when only the first value is bound.
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
