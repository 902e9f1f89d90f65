/*
 * Three holder types each keep one annotation value given to their constructor, exposed through a
 * property that only the constructor sets, so the entry is never reassigned afterwards; none
 * checks its argument, and they don't depend on each other.
 */
using System.Windows;
using BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    /// <summary>A point annotation of an inspection.</summary>
    public class AnnotationEntryPoint
    {
        public AnnotationEntryPoint(Point point)
        {
            Point = point;
        }

        /// <summary>
        /// System.Windows.Point is a struct, so the entry holds its own copy of the coordinates
        /// passed in.
        /// </summary>
        public Point Point { get; private set; }
    }

    /// <summary>An edge annotation of an inspection.</summary>
    public class AnnotationEntryEdge
    {
        public AnnotationEntryEdge(AnnotationEdge annotationEdge)
        {
            AnnotationEdge = annotationEdge;
        }

        /// <summary>
        /// The reference passed in is kept unchecked, so a null edge stays null here.
        /// </summary>
        public AnnotationEdge AnnotationEdge { get; private set; }
    }

    /// <summary>An object width annotation of an inspection.</summary>
    public class AnnotationEntryObjectWidth
    {
        public AnnotationEntryObjectWidth(AnnotationObjectWidth annotationObjectWidth)
        {
            AnnotationObjectWidth = annotationObjectWidth;
        }

        public AnnotationObjectWidth AnnotationObjectWidth { get; private set; }
    }
}
