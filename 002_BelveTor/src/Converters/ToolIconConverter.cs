/*
 * Maps a tool type name to an icon object stored in the application's WPF resources. Convert
 * treats the bound value as a string, GetToolIconResourceName turns a known name into a resource
 * key, and Application.Current.TryFindResource looks that key up. An unknown name, a non-string
 * value or a key that is missing from the resources all end in null rather than an exception.
 * ConvertBack throws, so bindings can only read through this converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveTor.Converters
{
    /// <summary>
    /// Converts a tool type string to the matching icon resource.
    /// </summary>
    public class ToolIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast yields null for non-string values, and null matches no case below, so a
            // bound int 5, for example, returns null.
            string resourceName = GetToolIconResourceName(value as string);
            if (resourceName == null)
            {
                return null;
            }
            // TryFindResource returns null when the key is absent, so a listed tool without a
            // defined icon resource also yields null.
            return Application.Current.TryFindResource(resourceName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static string GetToolIconResourceName(string toolType)
        {
            // Matching is exact and case-sensitive, so "camera" does not find CameraIcon.
            switch (toolType)
            {
                case "Camera":
                    return "CameraIcon"; 
                case "Blemish":
                    return "BlemishIcon";
                case "Match":
                    return "MatchIcon";
                case "Bead":
                    return "BeadIcon";
                case "Blob":
                    return "BlobIcon";
                // Key names do not always mirror tool names: AverageGray uses GreyScaleIcon, and
                // both Locate and LocateEx share LocateIcon.
                case "AverageGray":
                    return "GreyScaleIcon";
                case "Math":
                    return "MathIcon";
                case "Edge":
                    return "EdgeIcon";
                case "Object":
                    return "ObjectIcon";
                case "Locate":
                    return "LocateIcon";
                case "LocateEx":
                    return "LocateIcon";
                case "Measure":
                    return "MeasureIcon";
                case "Logic":
                    return "LogicIcon";
                case "LineDetect":
                    return "LineDetectIcon";
                case "CircleDetect":
                    return "CircleDetectIcon";
                case "Barcode":
                    return "BarcodeIcon";
                case "Unspecified":
                    return "UnspecifiedToolIcon";               
            }
            return null;
        }
    }
}
