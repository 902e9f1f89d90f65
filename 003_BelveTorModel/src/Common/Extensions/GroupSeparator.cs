namespace BelveTor.Common.Extensions
{
    /// <summary>
    /// Whether a number shown on screen groups its thousands (with the current culture's
    /// separator). The names of each group mean the same.
    /// </summary>
    public enum GroupSeparator
    {
        None = 0,
        NoGroupSeparator = None,
        DoNotUse = None,

        Yes = 1,
        On = Yes,
        Comma = Yes,
        Thousands = Yes,
        CurrentCulture = Yes,
        View = Yes,
    }
}
