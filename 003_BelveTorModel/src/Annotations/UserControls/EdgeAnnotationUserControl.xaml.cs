/*
 * Draws an edge annotation as a shape at the edge's position, rotated to the edge's angle. The
 * constructor places it once from the annotation data, and UpdatePresentationColors strokes it
 * with the pass or fail brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations.UserControls
{
    public partial class EdgeAnnotationUserControl : ContentControl
    {
        private readonly AnnotationElementEdge _AnnotationElementEdge;

        public EdgeAnnotationUserControl(AnnotationElementEdge annotationElementEdge)
        {
            if (annotationElementEdge == null)
            {
                throw new ArgumentNullException("AnnotationElementEdge == null");
            }

            _AnnotationElementEdge = annotationElementEdge;
            var edge = annotationElementEdge.AnnotationEntryEdge.AnnotationEdge;

            InitializeComponent();

            // The shape's geometry comes from the "EdgePoint" resource, which must be reachable
            // from this control.
            MainContainer.Data = FindResource("EdgePoint") as Geometry;
            Location.X = edge.location.x;
            Location.Y = edge.location.y;
            // The rotation pivots on the edge point itself, so the shape turns in place rather
            // than orbiting the origin.
            Rotation.CenterX = Location.X;
            Rotation.CenterY = Location.Y;
            // The 90-degree offset turns the marker perpendicular to the reported edge angle; for
            // example, an edge at 0 degrees gives a rotation of 90.
            Rotation.Angle = edge.angleDegree + 90f;
        }

        public void UpdatePresentationColors()
        {
            Brush brush = _AnnotationElementEdge.ToolPassFailState ? ROIConstants.ROI_TOOL_PASSED_BRUSH : ROIConstants.ROI_TOOL_FAILED_BRUSH;
            MainContainer.Stroke = brush;
            MainContainer.StrokeThickness = 2d;
        }

        public void UpdateSelectionState()
        {
        }
    }
}
