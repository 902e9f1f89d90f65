using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// One entry of an enumeration in the device dictionary: the number the sensor uses and its
    /// text ID.
    /// </summary>
    public class EnumerationEntry
    {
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
