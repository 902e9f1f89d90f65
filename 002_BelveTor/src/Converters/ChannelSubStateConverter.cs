/*
 * Turns a ChannelSubStateType into a short TX or RX activity label. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BelveTor.Model;

namespace BelveTor.Converters {

    public class ChannelSubStateConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is ChannelSubStateType) {
                switch ((ChannelSubStateType)value) {

                    // None yields an empty string, so no sub-state text is shown for it.
                    case ChannelSubStateType.None:      return "";
                    case ChannelSubStateType.Writing:   return "TX-Active";
                    case ChannelSubStateType.TxDone:    return "TX-Done";
                    // Busy and Ringing both show as "RX-Active", so the label cannot tell them
                    // apart.
                    case ChannelSubStateType.Busy:      return "RX-Active";
                    case ChannelSubStateType.Ringing:   return "RX-Active";
                    // The labels follow this mapping rather than the enum names: Query reads as
                    // "RX-Standby" and Reading as "RX-Done".
                    case ChannelSubStateType.Query:     return "RX-Standby";
                    case ChannelSubStateType.Reading:   return "RX-Done";
                    case ChannelSubStateType.TxError:   return "TX-Error";
                    case ChannelSubStateType.RxError:   return "RX-Error";
                    case ChannelSubStateType.Nack:      return "RX-NACK";

                    // Four question marks mark an enum value that has no case here. Five below
                    // mark a value that is not a ChannelSubStateType.
                    default: return "????";
                }
            }
            return "?????";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any write-back throws here, so only one-way bindings can use this converter.
            throw new NotImplementedException();
        }

    }   // end of class ChannelSubStateConverter


}   // end of namespace BelveTor.Converters
