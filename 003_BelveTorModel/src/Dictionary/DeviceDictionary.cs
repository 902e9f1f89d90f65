using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The device dictionary a sensor sent, as its text, its named enumeration sets, and an ID
    /// made from its text: sensors sending the same dictionary give the same ID.
    /// </summary>
    public class DeviceDictionary
    {
        private readonly string _DictionarySourceText;
        private readonly Dictionary<string, EnumerationSet> _EnumerationSets;

        public DeviceDictionary(string dictionarySourceText, Dictionary<string, EnumerationSet> enumerationSets)
        {
            _DictionarySourceText = dictionarySourceText;
            _EnumerationSets = enumerationSets;
            using (SHA1 sha1 = SHA1.Create())
            {
                UniqueID = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(dictionarySourceText))).Replace("-", "");
            }
        }

        public string DictionarySourceText
        {
            get { return _DictionarySourceText; }
        }

        public string UniqueID { get; private set; }

        /// <summary>
        /// The named set; null when the dictionary defines none of that name.
        /// </summary>
        public EnumerationSet GetEnumerationSet(string name)
        {
            EnumerationSet set;
            return _EnumerationSets.TryGetValue(name, out set) ? set : null;
        }
    }
}
