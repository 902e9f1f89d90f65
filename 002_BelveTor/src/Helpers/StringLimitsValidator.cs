using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTor.Languages;
using BelveTor.Model.Values;

namespace BelveTor.Helpers
{
    /// <summary>
    /// Checks a name typed for the sensor against the rules of its kind; null when it may be used,
    /// else the message telling why not.
    /// </summary>
    public static class StringLimitsValidator
    {
        /// <summary>
        /// Copies and transfers add "(n)" to names cut to 77 characters, so 80 is the longest.
        /// </summary>
        public const int INSPECTION_NAME_MAX_LENGTH = 80;

        /// <summary>
        /// The value's own current text is always accepted; existing names (compared ignoring case)
        /// may not be taken again.
        /// </summary>
        public static TextKey? ValidateStringLimits(StringValue currentValue, string text, StringValue.StringType type, IEnumerable<string> existingNames = null)
        {
            if (currentValue != null && text == currentValue.ActualValue)
                return null;

            TextKey? message = Validate(text, type, type == StringValue.StringType.InspectionName ? INSPECTION_NAME_MAX_LENGTH : -1);
            if (message == null && existingNames != null && existingNames.Any(n => string.Equals(n, text, StringComparison.CurrentCultureIgnoreCase)))
                message = TextKey.NAME_VALIDATION_DUPLICATE;
            return message;
        }

        /// <summary>
        /// A negative maximum length (not known) sets no limit.
        /// </summary>
        public static TextKey? Validate(string text, StringValue.StringType type, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(text))
                return TextKey.NAME_VALIDATION_EMPTY;

            if (maxLength >= 0 && text.Length > maxLength)
                return type == StringValue.StringType.InspectionName ? TextKey.GENERIC_ERROR_LONG_INS_NAME : TextKey.NAME_VALIDATION_TOO_LONG;

            // Inspection names become file names when inspections are transferred to the PC.
            if (type == StringValue.StringType.InspectionName && text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return TextKey.NAME_VALIDATION_INVALID_CHARACTERS;

            return null;
        }
    }
}
