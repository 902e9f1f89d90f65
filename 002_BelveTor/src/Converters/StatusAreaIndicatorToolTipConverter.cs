/*
 * Turns an ImageAreaViewModel status indicator value into localized tool-tip text for WPF
 * bindings. Convert picks a TextKey for each named enum member and passes it to
 * LanguageConverter.ConvertTextKey, so the text comes from whatever language that class resolves.
 * NONE, enum values with no case and values of any other type all give an empty string.
 * ConvertBack throws, so the converter serves only source-to-target bindings.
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
    public class StatusAreaIndicatorToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test also rejects null, which would otherwise fail the unboxing cast in the
            // switch; any such input falls through to the final empty-string return.
            if (value is ImageAreaViewModel.StatusAreaIndicatorType)
            {
                switch ((ImageAreaViewModel.StatusAreaIndicatorType)value)
                {
                    // NONE maps to an empty string here rather than to TextKey.None, unlike
                    // StatusAreaIndicatorTypeConverter.
                    case ImageAreaViewModel.StatusAreaIndicatorType.NONE:
                        return "";
                    case ImageAreaViewModel.StatusAreaIndicatorType.WAITING_FOR_TRIGGER_INSPECTION_CHANGED:
                        return LanguageConverter.ConvertTextKey(TextKey.WaitingForTriggerInspectionChanged);
                    case ImageAreaViewModel.StatusAreaIndicatorType.WAITING_FOR_TRIGGER_PARAMETER_CHANGED:
                        return LanguageConverter.ConvertTextKey(TextKey.WaitingForTriggerParameterChanged);
                    case ImageAreaViewModel.StatusAreaIndicatorType.WAITING_FOR_RESULTS:
                        return LanguageConverter.ConvertTextKey(TextKey.WaitingForResults);
                    // The enum and key names differ here: REMOTE_TEACH_LATCHED is shown with the
                    // RemoteTeachrequestProcessed text.
                    case ImageAreaViewModel.StatusAreaIndicatorType.REMOTE_TEACH_LATCHED:
                        return LanguageConverter.ConvertTextKey(TextKey.RemoteTeachrequestProcessed);
                    case ImageAreaViewModel.StatusAreaIndicatorType.APPLYING_CHANGES:
                        return LanguageConverter.ConvertTextKey(TextKey.ApplyingChanges);
                    case ImageAreaViewModel.StatusAreaIndicatorType.TRAINING_PATTERN:
                        return LanguageConverter.ConvertTextKey(TextKey.TrainingPattern);
                    case ImageAreaViewModel.StatusAreaIndicatorType.ACTIVATE_INSPECTION_PENDING:
                        return LanguageConverter.ConvertTextKey(TextKey.ACTIVATE_INSPECTION_PENDING);
                    // Catches any enum value without a case above, such as an integer cast to the
                    // enum that is outside its named members.
                    default:
                        return "";
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
