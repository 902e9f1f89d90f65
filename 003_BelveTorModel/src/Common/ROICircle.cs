/*
 * A circle region of interest that can be copied into a new object (the copy constructor and
 * Clone) or in place (Set), and that gives the top-left of its bounding square.
 */
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// A circle given by its center and radius; RotationAngle turns its grippers.
    /// </summary>
    public class ROICircle : ROIShape
    {
        public ROICircle()
        {
            Center = new XYPoint();
        }

        public ROICircle(ROICircle other)
        {
            Center = new XYPoint(other.Center.X, other.Center.Y);
            Radius = other.Radius;
            RotationAngle = other.RotationAngle;
        }

        public override ROIShapeType ShapeType
        {
            get { return ROIShapeType.Circle; }
        }

        /// <summary>
        /// Public setter: assigning a point shares that object with the caller, where Set and the
        /// copy constructor copy its coordinates.
        /// </summary>
        public XYPoint Center { get; set; }

        public double Radius { get; set; }

        public double RotationAngle { get; set; }

        /// <summary>
        /// Left and Top are the bounding square's top-left corner: center (50, 40) with radius 10
        /// gives (40, 30).
        /// </summary>
        public double Left
        {
            get { return Center.X - Radius; }
        }

        public double Top
        {
            get { return Center.Y - Radius; }
        }

        /// <summary>
        /// Copies into the existing Center object, so anything holding that point sees the new
        /// position.
        /// </summary>
        public void Set(ROICircle other)
        {
            Center.Set(other.Center);
            Radius = other.Radius;
            RotationAngle = other.RotationAngle;
        }

        public override ROIShape Clone()
        {
            return new ROICircle(this);
        }
    }
}
