/*
 * Checks Translations: DefaultLanguage holds built-in English text, a specific culture falls back
 * to its neutral language, Load reads text ids into TextKey entries, and a language file in the
 * program's Languages folder becomes the current language and takes saved edits.
 * Translations.Instance is shared, so the last test restores Name to "en" and deletes its file in
 * finally, leaving later tests unaffected.
 */
using System.Globalization;
using System.IO;
using System.Text;
using BelveTor.Languages;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The text of a key in a language: the built-in English texts, a language file beside the
    /// program, and the ids of the language files.
    /// </summary>
    public class TranslationsTests
    {
        [Fact]
        public void DefaultLanguage_GivesTheBuiltInTextOfAKey()
        {
            Translation english = Translations.Instance.DefaultLanguage;

            Assert.Equal("Cancel", english[TextKey.Cancel_Button]);
            Assert.False(english.LoadedFromFile);
        }

        [Fact]
        public void SpecificCultureWithoutTexts_GivesItsNeutralLanguage()
        {
            // en-GB has no texts of its own, so the indexer returns the very same DefaultLanguage
            // object.
            Assert.Same(Translations.Instance.DefaultLanguage, Translations.Instance[new CultureInfo("en-GB")]);
        }

        [Fact]
        public void NumericTextId_IsReadUnderItsUnderscoreKey()
        {
            // Load below reads from a stream, not from this path.
            var language = new Translation(new CultureInfo("en"), "unused.xml");

            // A numeric id is read under the TextKey with a leading underscore. An id that names
            // no key is skipped without failing the load.
            language.Load(new MemoryStream(Encoding.UTF8.GetBytes("<texts><text id=\"4470\">Waiting</text><text id=\"NoSuchKey\">x</text></texts>")), false);

            Assert.Equal("Waiting", language[TextKey._4470]);
            // Only ids present in the stream are held, so OK is absent.
            Assert.False(language.ContainsKey(TextKey.OK));
        }

        [Fact]
        public void LanguageFileBesideTheProgram_IsTheCurrentLanguageAndTakesEdits()
        {
            string folder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Languages");
            string file = Path.Combine(folder, "fr.xml");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "<texts><text id=\"OK\">D'accord</text></texts>");
            // Name is set after the file exists, so CurrentLanguage finds and loads fr.xml.
            Translations.Instance.Name = "fr";
            try
            {
                Translation french = Translations.Instance.CurrentLanguage;
                Assert.True(french.LoadedFromFile);
                Assert.Equal("D'accord", french[TextKey.OK]);

                // A fresh Translation that reads the saved file sees both the existing OK text and
                // the new Cancel text, so the save kept the entries already in the file.
                french.SaveToFile(TextKey.Cancel, "Annuler");

                var reread = new Translation(new CultureInfo("fr"), file);
                using (Stream stream = File.OpenRead(file))
                    reread.Load(stream, true);
                Assert.Equal("D'accord", reread[TextKey.OK]);
                Assert.Equal("Annuler", reread[TextKey.Cancel]);
            }
            finally
            {
                Translations.Instance.Name = "en";
                File.Delete(file);
            }
        }
    }
}
