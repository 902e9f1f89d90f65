using System;
using BelveTor.Model.Inspections;

namespace BelveTor.Events
{
    /// <summary>
    /// Names the tool whose result was picked in the results list, to be highlighted.
    /// </summary>
    public class HighlightToolEventArgs : EventArgs
    {
        public HighlightToolEventArgs(Tool tool)
        {
            Tool = tool;
        }

        public Tool Tool { get; private set; }
    }
}
