using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// The sensor's layout dictionary: a LayoutDictionary element holding LayoutSet elements
    /// (Name), each holding Page elements with their Item elements. Its UniqueID is the MD5 of
    /// its text, so one layout is cached once however it arrived.
    /// </summary>
    public class LayoutDictionary
    {
        private readonly XElement _Root;

        private LayoutDictionary(string sourceXml)
        {
            SourceXml = sourceXml;
            _Root = XElement.Parse(sourceXml);
            using (MD5 md5 = MD5.Create())
            {
                UniqueID = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(sourceXml)).Select(b => b.ToString("X2")));
            }
        }

        public static LayoutDictionary Create(string sourceXml)
        {
            return new LayoutDictionary(sourceXml);
        }

        public string SourceXml { get; private set; }

        public string UniqueID { get; private set; }

        /// <summary>
        /// The layout set of that name; null when the dictionary has none.
        /// </summary>
        public LayoutSet LookupLayoutSet(string name)
        {
            XElement element = _Root.Elements("LayoutSet").FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), name, StringComparison.Ordinal));
            return element == null ? null : new LayoutSet(element);
        }
    }
}
