/*
 * Draws a small plus-shaped cross at every sample point as one WPF shape. The constructor builds
 * all line geometry once, and DefiningGeometry hands that group to the Shape base for layout and
 * rendering. An empty list gives an empty shape.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using BelveTor.Model.Common.AnnotationType;

namespace BelveTor.Model.Annotations
{
    public sealed class AreaCentroids : Shape
    {
        GeometryGroup geometry_group = new GeometryGroup();

        /// <summary>
        /// Each arm reaches this far on either side of the point, so a point at (10, 20) gets
        /// segments (10,17)-(10,23) and (7,20)-(13,20).
        /// </summary>
        readonly int half_size = 3;

        public AreaCentroids(List<AnnotationPoint> samplePoints)
        {
            foreach (var samplePoint in samplePoints)
            {
                var lg = new LineGeometry();
                lg.StartPoint = new Point(samplePoint.x, samplePoint.y - half_size);
                lg.EndPoint = new Point(samplePoint.x, samplePoint.y + half_size);

                var lg2 = new LineGeometry();
                lg2.StartPoint = new Point(samplePoint.x - half_size, samplePoint.y);
                lg2.EndPoint = new Point(samplePoint.x + half_size, samplePoint.y);
                
                // Line segments enclose no area, so these crosses appear only through Stroke,
                // never through Fill.
                geometry_group.Children.Add(lg);
                geometry_group.Children.Add(lg2);
            }
        }

        static AreaCentroids()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AreaCentroids), new FrameworkPropertyMetadata(typeof(AreaCentroids)));
        }

        protected override Geometry DefiningGeometry
        {
            get { return this.geometry_group; }
        }
    }
}
