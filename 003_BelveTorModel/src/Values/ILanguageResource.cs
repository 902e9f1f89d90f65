namespace BelveTor.Model.Values
{
    /// <summary>
    /// Something shown to the user as a translated text: the name of its TextKey, and the text to
    /// show when no language has that key.
    /// </summary>
    public interface ILanguageResource
    {
        string TextKeyName { get; }

        string TextFallbackValue { get; }
    }
}
