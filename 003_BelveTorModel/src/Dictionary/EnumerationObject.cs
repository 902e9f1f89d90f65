using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// An enumeration type of the device dictionary: its name and its entries.
    /// </summary>
    public class EnumerationObject
    {
        public EnumerationObject(string name, IEnumerable<EnumerationEntry> entries)
        {
            Name = name;
            Entries = new List<EnumerationEntry>(entries);
        }

        public string Name { get; private set; }

        public List<EnumerationEntry> Entries { get; private set; }
    }
}
