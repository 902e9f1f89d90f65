/*
 * An arc region of interest whose copy constructor and Clone give each copy its own Center point,
 * so moving one copy's center leaves the other unchanged.
 */
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// A circular path around Center at Radius, Width pixels wide.
    /// </summary>
    public class ROIArc : ROIShape
    {
        public ROIArc()
        {
            Center = new XYPoint();
        }

        public ROIArc(ROIArc other)
        {
            Center = new XYPoint(other.Center.X, other.Center.Y);
            Radius = other.Radius;
            Width = other.Width;
        }

        public override ROIShapeType ShapeType
        {
            get { return ROIShapeType.Arc; }
        }

        /// <summary>
        /// Private setter: outside the constructors, the center is moved only through the point
        /// itself.
        /// </summary>
        public XYPoint Center { get; private set; }

        public double Radius { get; set; }

        public uint Width { get; set; }

        public override ROIShape Clone()
        {
            return new ROIArc(this);
        }
    }
}
