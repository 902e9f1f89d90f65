using BelveTor.Languages;
using BelveTor.Model.Values;

namespace BelveTor.Converters
{
    /// <summary>
    /// LanguageConverter's lookups written as calls on the key or resource itself.
    /// </summary>
    public static class LanguageConverterExtensions
    {
        public static string ConvertTextKey(this TextKey key)
        {
            return LanguageConverter.ConvertTextKey(key);
        }

        public static string ConvertResource(this ILanguageResource resource)
        {
            return LanguageConverter.ConvertResource(resource);
        }
    }
}
