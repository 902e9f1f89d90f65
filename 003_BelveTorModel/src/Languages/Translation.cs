using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace BelveTor.Languages
{
    /// <summary>
    /// The texts of one language. A language file is XML holding &lt;text id="key"&gt;text&lt;/text&gt;
    /// elements; ids that name no TextKey are skipped.
    /// </summary>
    public class Translation
    {
        private readonly Dictionary<TextKey, string> _texts = new Dictionary<TextKey, string>();
        private readonly string _fileName;

        public Translation(CultureInfo culture, string fileName)
        {
            Culture = culture;
            _fileName = fileName;
        }

        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// True when the texts were read from a language file beside the program, which
        /// SaveToFile writes back to; false for the built-in texts.
        /// </summary>
        public bool LoadedFromFile { get; private set; }

        internal bool IsEmpty
        {
            get
            {
                lock (_texts)
                    return _texts.Count == 0;
            }
        }

        public bool ContainsKey(TextKey key)
        {
            lock (_texts)
                return _texts.ContainsKey(key);
        }

        /// <summary>
        /// The text for the key, or null when this language has none.
        /// </summary>
        public string this[TextKey key]
        {
            get
            {
                string text;
                lock (_texts)
                    return _texts.TryGetValue(key, out text) ? text : null;
            }
        }

        /// <summary>
        /// Reads the texts of a language document; a later text of the same key replaces an
        /// earlier one.
        /// </summary>
        public void Load(Stream stream, bool fromFile)
        {
            XDocument document = XDocument.Load(stream);
            lock (_texts)
            {
                foreach (XElement text in document.Descendants("text"))
                {
                    TextKey key;
                    var id = (string)text.Attribute("id");
                    if (id != null && System.Enum.TryParse(XmlId2TextKeyName(id), out key))
                        _texts[key] = text.Value;
                }
            }
            LoadedFromFile |= fromFile;
        }

        /// <summary>
        /// Sets the text of a key and writes all texts of this language to its file.
        /// </summary>
        public void SaveToFile(TextKey key, string text)
        {
            XDocument document;
            lock (_texts)
            {
                _texts[key] = text;
                document = new XDocument(new XElement("texts",
                    _texts.OrderBy(t => t.Key.ToString()).Select(t => new XElement("text", new XAttribute("id", t.Key.ToString()), t.Value))));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            document.Save(_fileName);
            LoadedFromFile = true;
        }

        /// <summary>
        /// Makes a TextKey member name of a text id: characters that a name cannot hold become
        /// '_', and an id starting with a digit gets a leading '_' ("4470" gives "_4470",
        /// "Colour.Red" gives "Colour_Red").
        /// </summary>
        public static string XmlId2TextKeyName(string xmlId)
        {
            var name = new StringBuilder(xmlId.Length + 1);
            if (xmlId.Length == 0 || char.IsDigit(xmlId[0]))
                name.Append('_');
            foreach (char c in xmlId)
                name.Append(char.IsLetterOrDigit(c) ? c : '_');
            return name.ToString();
        }
    }
}
