/*
 * Binds a checkbox to a role feature state. A state shows as checked only when it is enabled,
 * either plain or key protected, and toggling the box writes back plain enabled or disabled.
 */
using System;
using System.Windows.Data;
using BelveTor.Model.UserProfiles;
using static BelveTor.Model.Common.CommonTypes;

namespace BelveTor.SystemSettings.ViewModel
{
    public class StateToCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var state = (USER_CLASS_STATE)value;
            if (state == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED ||
                state == USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED_KEY_PROTECTED)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This method never returns a key-protected state, so a round trip of
            // ENABLED_KEY_PROTECTED comes back as ENABLED.
            var isChecked = (bool)value;
            return isChecked ? USER_CLASS_STATE.USER_ROLE_FEATURE_ENABLED : USER_CLASS_STATE.USER_ROLE_FEATURE_DISABLED;
        }
    }

}
