using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A text to show: a TextKey to translate, with the text to show when no language has it, or
    /// a literal shown as it is (a number, a name).
    /// </summary>
    public class LanguageResource : ILanguageResource
    {
        public LanguageResource(string textKeyName, string textFallbackValue)
        {
            TextKeyName = textKeyName;
            TextFallbackValue = textFallbackValue;
        }

        public string TextKeyName { get; private set; }

        public string TextFallbackValue { get; private set; }

        public static ILanguageResource Create(TextKey textKey, string textFallbackValue)
        {
            return new LanguageResource(textKey.ToString(), textFallbackValue);
        }

        public static ILanguageResource CreateLiteral(string text)
        {
            return new LanguageResource(null, text);
        }
    }
}
