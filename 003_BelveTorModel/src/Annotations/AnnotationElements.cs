/*
 * Pairs an edge or object-width annotation entry with whether its tool passed, so that drawing
 * code can pick the pass or fail colour for each one. A shared frozen cyan brush is also provided
 * for points.
 */
using System.Windows.Media;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// An annotation shown over the image, drawn in the pass or fail colour of its tool.
    /// </summary>
    public abstract class AnnotationElement
    {
        public static readonly Brush SHAPE_STATE_BRUSH_POINT = Frozen(Colors.Cyan);

        protected AnnotationElement(bool toolPassFailState)
        {
            ToolPassFailState = toolPassFailState;
        }

        /// <summary>True when the tool that made the annotation passed.</summary>
        public bool ToolPassFailState { get; private set; }

        /// <summary>
        /// Freezing makes the brush unmodifiable. That is what lets this single static instance be
        /// shared and used on threads other than the one that created it.
        /// </summary>
        private static Brush Frozen(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>
    /// One edge entry together with the result of the tool that produced it.
    /// </summary>
    public class AnnotationElementEdge : AnnotationElement
    {
        public AnnotationElementEdge(AnnotationEntryEdge annotationEntryEdge, bool toolPassFailState)
            : base(toolPassFailState)
        {
            AnnotationEntryEdge = annotationEntryEdge;
        }

        public AnnotationEntryEdge AnnotationEntryEdge { get; private set; }
    }

    /// <summary>
    /// One object-width entry together with the result of the tool that produced it.
    /// </summary>
    public class AnnotationElementObjectWidth : AnnotationElement
    {
        public AnnotationElementObjectWidth(AnnotationEntryObjectWidth annotationEntryObjectWidth, bool toolPassFailState)
            : base(toolPassFailState)
        {
            AnnotationEntryObjectWidth = annotationEntryObjectWidth;
        }

        public AnnotationEntryObjectWidth AnnotationEntryObjectWidth { get; private set; }
    }
}
