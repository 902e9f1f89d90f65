using System.Collections.Generic;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The members of an aggregate dictionary object: member key to type name ("Float",
    /// "String", ...), and to member name as the secondary key.
    /// </summary>
    public class TypeDefs
    {
        private readonly SortedDictionary<ushort, KeyValuePair<string, string>> _Members = new SortedDictionary<ushort, KeyValuePair<string, string>>();

        /// <param name="members">Entries "key=Type:Name".</param>
        public TypeDefs(IEnumerable<EnumerationEntry> members)
        {
            foreach (EnumerationEntry member in members)
            {
                string[] parts = member.TextID.Split(new[] { ':' }, 2);
                _Members[(ushort)member.NumericID] = new KeyValuePair<string, string>(parts[0], parts.Length > 1 ? parts[1] : parts[0]);
            }
        }

        public IEnumerable<ushort> Keys
        {
            get { return _Members.Keys; }
        }

        /// <summary>The type name of the member.</summary>
        public string this[int key]
        {
            get { return _Members[(ushort)key].Key; }
        }

        /// <summary>The member's name.</summary>
        public string SecondaryKey(int key)
        {
            return _Members[(ushort)key].Value;
        }
    }
}
