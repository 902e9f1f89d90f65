using BelveTor.Languages;

namespace BelveTor.Model.Constants
{
    /// <summary>
    /// Text keys named for the places that show them.
    /// </summary>
    public static class TextKeys
    {
        public const TextKey CloseWarning_PendingChangesToInspection = TextKey.CloseWarning_PendingChangesToInspection;
    }
}
