/*
 * Maps a path-type name, taken from the bound value's ToString, to WPF path markup for the
 * matching icon. "ARC" gets its own geometry, while "LINE" and any other text share one;
 * conversion is one-way, so ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace BelveTor.Converters
{
	public class PathPathConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Matching is exact and case-sensitive, since a C# switch on a string compares with
			// ordinal equality.
			switch (value.ToString())
			{
				case "LINE":
					return "M29.5,7.5L22.5,0.5L22.5,4L0.5,4L0.5,11L22.5,11L22.5,14.5z";
				case "ARC":
					return "M2.00961894323342,7.5C4.68911123275757,2.85898447036743,9.64101696014404,0,15,0C20.3589839935303,0,25.3108882904053,2.85898447036743,27.9903812408447,7.5L22.7942286340599,10.5C21.1865329742432,7.71539068222046,18.2153911590576,6,15,6C11.7846097946167,6,8.81346607208252,7.71539068222046,7.20577144622803,10.5z";
				default:
					return "M29.5,7.5L22.5,0.5L22.5,4L0.5,4L0.5,11L22.5,11L22.5,14.5z";
			}


		}


		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
