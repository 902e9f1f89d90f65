namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// What a GripperHandler reports about the cursor or the keyboard on its gripper.
    /// </summary>
    public enum GripperEventType
    {
        CURSOR_ENTER,
        CURSOR_OVER,
        CURSOR_GRABBED,
        CURSOR_DRAGGING,
        /// <summary>A release after a drag.</summary>
        CURSOR_RELEASED,
        /// <summary>A release with no move since the grab.</summary>
        CURSOR_CLICKED,
        CURSOR_EXIT,
        LOST_FOCUS
    }
}
