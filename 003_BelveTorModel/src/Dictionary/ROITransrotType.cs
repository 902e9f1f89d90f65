namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// Whether a region follows the part's offset and rotation found by the tool's anchor.
    /// </summary>
    public enum ROITransrotType
    {
        ApplyTransRot,
        NoApplyTransRot,
    }
}
