namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// What happened to a region element. The controls name the same event differently; the
    /// names of one event share one value, so a listener sees what any sender fires.
    /// </summary>
    public enum ROIElementEventType
    {
        DataEntry,

        /// <summary>The region was grabbed: its tool gets selected.</summary>
        MouseDown,
        LeftButtonDown = MouseDown,
        SELECTED = MouseDown,
        Selected = MouseDown,
        ROI_SELECTED = MouseDown,
        CURSOR_GRABBED = MouseDown,
        HOVER_OVER = MouseDown,

        /// <summary>The region was released after an edit: its value goes to the sensor.</summary>
        MouseUp,
        LeftButtonUp = MouseUp,
        EDITED = MouseUp,
        Released = MouseUp,
        CURSOR_RELEASED = MouseUp,
        VALUE_CHANGED = MouseUp,

        /// <summary>The moniker's add/remove icon was clicked.</summary>
        AddMask,
        CLICK_ADDREMOVE_MASK = AddMask,
        AddRemove = AddMask,
        ADD_REMOVE_SHAPE_SELECTED = AddMask,
        ADD_REMOVE_TOOL_TYPE = AddMask,
        MONIKER_ADD_REMOVE_SHAPE = AddMask,

        PreviousShape,
        PREVIOUS_SHAPE_SELECTED = PreviousShape,
        PREVIOUS_SHAPE_TYPE = PreviousShape,
        MONIKER_PREVIOUS_SHAPE = PreviousShape,

        NextShape,
        NEXT_SHAPE_SELECTED = NextShape,
        NEXT_SHAPE_TYPE = NextShape,
        MONIKER_NEXT_SHAPE = NextShape,
    }
}
