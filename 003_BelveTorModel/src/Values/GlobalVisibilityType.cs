namespace BelveTor.Model.Values
{
    /// <summary>
    /// Which tools' regions of interest the image shows: all, only the selected tool's, or none.
    /// The region controls spell these differently; each spelling shares its value.
    /// </summary>
    public enum GlobalVisibilityType
    {
        visibleAll,
        SHOW_ALL_TOOLS = visibleAll,
        SHOW_ALL_VISIBLE = visibleAll,
        ALL_ROIS_VISIBLE = visibleAll,
        ALL_ROIS = visibleAll,
        VISIBLE_AT_ALL_TIMES = visibleAll,
        visibleSelectedTool,
        SHOW_SELECTED_TOOL = visibleSelectedTool,
        SHOW_ONLY_SELECTED = visibleSelectedTool,
        SELECTED_ROIS_VISIBLE = visibleSelectedTool,
        ACTIVE_ROIS = visibleSelectedTool,
        VISIBLE_IN_DEFAULT_STATE = visibleSelectedTool,
        visibleNone,
    }
}
