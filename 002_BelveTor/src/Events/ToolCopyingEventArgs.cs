using System;

namespace BelveTor.Events
{
    /// <summary>
    /// Names the tool being copied, by its index in the tool list.
    /// </summary>
    public class ToolCopyingEventArgs : EventArgs
    {
        public int ToolIndex { get; set; }
    }
}
