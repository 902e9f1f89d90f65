/*
 * Turns an ImageAreaViewModel status indicator value into a localized label for WPF bindings,
 * using the same TextKey mapping as StatusAreaIndicatorToolTipConverter except for NONE, which
 * gets the TextKey.None text. Each named member goes through LanguageConverter.ConvertTextKey. An
 * enum value without a case gives an empty string, while a value that is not this enum type at
 * all, including null, gives the literal "?????", so the two cases can be told apart. ConvertBack
 * throws, so only source-to-target bindings can use it.
 */
#region Using Directives

using System;
using System.Globalization;

using System.Windows.Data;

using BelveTor.Languages;
using BelveTor.SensorScreen.ViewModel;

#endregion

namespace BelveTor.Converters
{
    public class StatusAreaIndicatorTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Boxed enum values pass this check; null or any other type skips to the "?????"
            // return below.
            if (value is ImageAreaViewModel.StatusAreaIndicatorType)
            {
                switch ((ImageAreaViewModel.StatusAreaIndicatorType)value)
                {
                    // Unlike the tool-tip converter, NONE gets localized text, so the idle state
                    // still has a label.
                    case ImageAreaViewModel.StatusAreaIndicatorType.NONE:
                        return LanguageConverter.ConvertTextKey(TextKey.None);
                    case ImageAreaViewModel.StatusAreaIndicatorType.WAITING_FOR_TRIGGER_INSPECTION_CHANGED:
                        return LanguageConverter.ConvertTextKey(TextKey.WaitingForTriggerInspectionChanged);
                    case ImageAreaViewModel.StatusAreaIndicatorType.WAITING_FOR_TRIGGER_PARAMETER_CHANGED:
                        return LanguageConverter.ConvertTextKey(TextKey.WaitingForTriggerParameterChanged);
                    case ImageAreaViewModel.StatusAreaIndicatorType.WAITING_FOR_RESULTS:
                        return LanguageConverter.ConvertTextKey(TextKey.WaitingForResults);
                    case ImageAreaViewModel.StatusAreaIndicatorType.REMOTE_TEACH_LATCHED:
                        return LanguageConverter.ConvertTextKey(TextKey.RemoteTeachrequestProcessed);
                    case ImageAreaViewModel.StatusAreaIndicatorType.APPLYING_CHANGES:
                        return LanguageConverter.ConvertTextKey(TextKey.ApplyingChanges);
                    case ImageAreaViewModel.StatusAreaIndicatorType.TRAINING_PATTERN:
                        return LanguageConverter.ConvertTextKey(TextKey.TrainingPattern);
                    case ImageAreaViewModel.StatusAreaIndicatorType.ACTIVATE_INSPECTION_PENDING:
                        return LanguageConverter.ConvertTextKey(TextKey.ACTIVATE_INSPECTION_PENDING);
                    // Reached by enum integers outside the named members, and returns an empty
                    // string rather than the "?????" used for wrong types.
                    default:
                        return "";
                }
            }
            return "?????";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
