/*
 * Turns a FieldStateType into a background brush: white for Normal, translucent yellow for Warning
 * and translucent red for Error. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using BelveTor.Model;

namespace BelveTor.Converters {

    public class ChannelFieldStateConverter : IValueConverter {

        /// <summary>
        /// The brushes are static, so every binding that uses this converter shares the same three
        /// instances.
        /// </summary>
        static readonly Brush FIELD_STATE_NORMAL_BRUSH = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// An alpha of 190 out of 255 lets part of what lies behind the field show through the
        /// yellow and the red.
        /// </summary>
        static readonly Brush FIELD_STATE_WARNING_BRUSH = new SolidColorBrush(Color.FromArgb(190, 255, 255, 0));
        static readonly Brush FIELD_STATE_ERROR_BRUSH = new SolidColorBrush(Color.FromArgb(190, 255, 0, 0));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is FieldStateType) {
                switch ((FieldStateType)value) {
                    case FieldStateType.Normal: return FIELD_STATE_NORMAL_BRUSH;
                    case FieldStateType.Warning: return FIELD_STATE_WARNING_BRUSH;
                    case FieldStateType.Error: return FIELD_STATE_ERROR_BRUSH;
                    // An enum value outside the three named states falls back to the white normal
                    // brush.
                    default:                   return FIELD_STATE_NORMAL_BRUSH;
                }
            }
            // A value that is not a FieldStateType gets the string "?????" instead of a brush.
            return "?????";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }

    }   // end of class ChannelFieldStateConverter


}   // end of namespace BelveTor.Converters
