using System;
using System.Windows.Media;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// Part of a tool's pixel annotation to pick out on the image: count pixels from start, drawn
    /// with brush at width (-1 for the annotation's own); a null brush clears the highlight.
    /// </summary>
    public class SinglePixelAnnotationEventArgs : EventArgs
    {
        public SinglePixelAnnotationEventArgs(Tool tool, int start, int count, Brush brush, int width)
        {
            Tool = tool;
            Start = start;
            Count = count;
            Brush = brush;
            Width = width;
        }

        public Tool Tool { get; private set; }

        public int Start { get; private set; }

        public int Count { get; private set; }

        public Brush Brush { get; private set; }

        public int Width { get; private set; }
    }
}
