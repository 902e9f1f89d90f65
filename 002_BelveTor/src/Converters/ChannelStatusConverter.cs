/*
 * Turns a ChannelStateType into the status text shown for a channel, with one readable label per
 * state. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BelveTor.Model;

namespace BelveTor.Converters {

    public class ChannelStatusConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is ChannelStateType) {
                switch ((ChannelStateType)value) {

                    // Each label spells out its state in words, so ConnectionAttempFail becomes
                    // "Connection Attempt Failed".
                    case ChannelStateType.Reserved:             return "Reserved";
                    case ChannelStateType.Disconnected:         return "Disconnected";
                    case ChannelStateType.Connected:            return "Connected";
                    case ChannelStateType.Connecting:           return "Connecting";
                    case ChannelStateType.ConnectionLost:       return "Connection Lost";
                    case ChannelStateType.ConnectionAttempFail: return "Connection Attempt Failed";
                    case ChannelStateType.ConnectionAborted:    return "Connection Aborted";

                    // Four question marks mark an enum value that has no case here. Five below
                    // mark a value that is not a ChannelStateType at all, so the two cases can be
                    // told apart on screen.
                    default: return "????";
                }
            }
            return "?????";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any binding that writes back through this converter throws here, so it only suits
            // one-way bindings.
            throw new NotImplementedException();
        }

    }   // end of class ChannelStatusConverter


}   // end of namespace BelveTor.Converters
