/*
 * Draws an object-width annotation as a grid exactly as wide as the measured width, centred on the
 * measured centre and rotated about it. The shape is set against one side of the grid according to
 * polarity. UpdatePresentationColors paints the stroke and fill with the pass or fail brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations.UserControls
{
    public partial class ObjectWidthAnnotationUserControl : UserControl
    {
        private readonly AnnotationElementObjectWidth _AnnotationElementObjectWidth;

        public ObjectWidthAnnotationUserControl(AnnotationElementObjectWidth annotationElementObjectWidth)
        {
            if (annotationElementObjectWidth == null)
            {
                throw new ArgumentNullException("AnnotationElementObjectWidth == null");
            }

            _AnnotationElementObjectWidth = annotationElementObjectWidth;
            var objectWidth = _AnnotationElementObjectWidth.AnnotationEntryObjectWidth.AnnotationObjectWidth;

            InitializeComponent();

            // Shifts left by half the width so the grid is centred on the measured centre; for
            // example, centre x 100 and width 40 give a left edge at 80, spanning 80 to 120.
            Location.X = objectWidth.center.x - objectWidth.width / 2f;
            Location.Y = objectWidth.center.y;
            MainGrid.Width = objectWidth.width;
            // The rotation uses the true centre, not Location, so it pivots about the middle of
            // the width.
            Rotation.Angle = objectWidth.angleDegree - 90f;
            Rotation.CenterX = objectWidth.center.x;
            Rotation.CenterY = objectWidth.center.y;

            // Polarity 0 puts the shape at the grid's bottom, and any other value puts it at the
            // top.
            if (objectWidth.polarity == 0)
            {
                MainShape.VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                MainShape.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        public void UpdatePresentationColors()
        {
            Brush brush = _AnnotationElementObjectWidth.ToolPassFailState ? ROIConstants.ROI_TOOL_PASSED_BRUSH : ROIConstants.ROI_TOOL_FAILED_BRUSH;
            MainShape.Stroke = brush;
            MainShape.Fill = brush;
        }

        public void UpdateSelectionState()
        {
        }
    }
}
