using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// A named list of enumeration entries the device dictionary defines ("DIO_Meaning", "Units"),
    /// shared by the values that choose from it.
    /// </summary>
    public class EnumerationSet : List<EnumerationEntry>
    {
        public EnumerationSet(IEnumerable<EnumerationEntry> entries) : base(entries)
        {
        }

        /// <summary>The entry of that name; null when the set has none.</summary>
        public EnumerationEntry this[string textID]
        {
            get { return Find(e => e.TextID == textID); }
        }
    }
}
