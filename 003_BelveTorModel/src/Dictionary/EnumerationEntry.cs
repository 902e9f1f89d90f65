using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// One entry of an enumeration in the device dictionary: the number the sensor uses and its
    /// text ID.
    /// </summary>
    public class EnumerationEntry : ILanguageResource
    {
        /// <summary>
        /// How a rule of an enumeration's limits treats an entry.
        /// </summary>
        [System.Flags]
        public enum ENUM_BITS : ushort
        {
            NONE = 0,
            CONDITIONAL_ON = 0x01,
            RESULT_ON = 0x02,
            DISABLED = 0x04,
            VARIABLE_OMITTED = 0x08,
            VARIABLE_DISABLED = 0x10,
            VARIABLE_READONLY = 0x20,
        }

        private readonly int _NumericID;
        private readonly string _TextID;

        public EnumerationEntry(int numericID, string textID)
        {
            _NumericID = numericID;
            _TextID = textID;
        }

        public int NumericID
        {
            get { return _NumericID; }
        }

        public string TextID
        {
            get { return _TextID; }
        }

        /// <summary>
        /// The entry's text ID names its translation.
        /// </summary>
        public string TextKeyName
        {
            get { return _TextID; }
        }

        public string TextFallbackValue
        {
            get { return _TextID; }
        }

        /// <summary>
        /// The text ID: the screens compare an entry's text with a name ("Disabled") and show it.
        /// </summary>
        public override string ToString()
        {
            return _TextID;
        }

        /// <summary>
        /// The entry whose numeric ID is the given text; a number the list doesn't hold gives an
        /// entry with an empty text ID.
        /// </summary>
        public static EnumerationEntry Find(IEnumerable<EnumerationEntry> entries, string numericIDText)
        {
            int numericID = int.Parse(numericIDText.Trim(), CultureInfo.InvariantCulture);
            return entries.FirstOrDefault(e => e.NumericID == numericID) ?? new EnumerationEntry(numericID, "");
        }
    }
}
