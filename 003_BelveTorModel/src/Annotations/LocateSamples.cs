/*
 * Marks every sample point with a small circle, all held in one geometry group that
 * DefiningGeometry returns to the Shape base. The circles are built once in the constructor, and
 * an empty list yields an empty shape.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Shapes;
using BelveTor.Model.Annotations.UserControls;
using BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    public sealed class LocateSamples : Shape
    {
        GeometryGroup geometry_group = new GeometryGroup();

        public LocateSamples(List<AnnotationPoint> samplePoints)
        {
            foreach (var samplePoint in samplePoints)
            {
                // Nonzero replaces the group's EvenOdd default, so where two circles overlap the
                // shared area stays filled instead of being cut out.
                geometry_group.FillRule = FillRule.Nonzero;

                var ellipse = new EllipseGeometry();

                ellipse.Center = new Point(samplePoint.x, samplePoint.y);
                // Equal radii make each marker a circle 6 units across.
                ellipse.RadiusX = 3;
                ellipse.RadiusY = 3;

                geometry_group.Children.Add(ellipse);
            }
        }

        static LocateSamples()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (LocateSamples), new FrameworkPropertyMetadata(typeof (LocateSamples)));
        }

        protected override Geometry DefiningGeometry
        {
            get { return this.geometry_group; }
        }
    }
}
