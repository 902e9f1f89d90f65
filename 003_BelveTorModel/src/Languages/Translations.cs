using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BelveTor.Languages
{
    /// <summary>
    /// The languages of the program. A language's texts are the built-in ones of this assembly
    /// (resource BelveTor.Languages.&lt;name&gt;.xml), then those of the file
    /// Languages\&lt;name&gt;.xml beside the program, whose texts win.
    /// </summary>
    public sealed class Translations
    {
        private const string DefaultName = "en";

        private static readonly Translations _instance = new Translations();
        private readonly Dictionary<string, Translation> _languages = new Dictionary<string, Translation>(StringComparer.OrdinalIgnoreCase);
        private string _name = DefaultName;

        public static Translations Instance
        {
            get { return _instance; }
        }

        private readonly string _filesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");

        /// <summary>
        /// The name (culture tag) of the language in use, e.g. "en" or "zh-tw".
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = string.IsNullOrEmpty(value) ? DefaultName : value; }
        }

        public Translation CurrentLanguage
        {
            get { return this[CultureInfo.GetCultureInfo(Name)]; }
        }

        public Translation DefaultLanguage
        {
            get { return this[CultureInfo.GetCultureInfo(DefaultName)]; }
        }

        /// <summary>
        /// The language of the culture; a specific culture with no texts of its own ("en-US")
        /// gives the language of its neutral culture ("en").
        /// </summary>
        public Translation this[CultureInfo culture]
        {
            get
            {
                Translation language = Load(culture);
                if (language.IsEmpty && culture.Name.Length > 0 && !culture.IsNeutralCulture)
                    return Load(culture.Parent);
                return language;
            }
        }

        private Translation Load(CultureInfo culture)
        {
            lock (_languages)
            {
                Translation language;
                if (_languages.TryGetValue(culture.Name, out language))
                    return language;
                string fileName = Path.Combine(_filesFolder, culture.Name + ".xml");
                language = new Translation(culture, fileName);
                using (Stream builtIn = typeof(Translations).Assembly.GetManifestResourceStream("BelveTor.Languages." + culture.Name + ".xml"))
                {
                    if (builtIn != null)
                        language.Load(builtIn, false);
                }
                if (File.Exists(fileName))
                {
                    using (Stream file = File.OpenRead(fileName))
                        language.Load(file, true);
                }
                _languages.Add(culture.Name, language);
                return language;
            }
        }
    }
}
