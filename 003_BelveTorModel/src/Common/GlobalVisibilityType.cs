namespace BelveTor.Model.Common
{
    /// <summary>
    /// Which tools' regions of interest the image shows: all, only the selected tool's, or none.
    /// </summary>
    public enum GlobalVisibilityType
    {
        visibleAll,
        visibleSelectedTool,
        visibleNone,
    }
}
