/*
 * An ellipse region of interest that can be copied into a new object or in place, and that gives
 * the edges of its box before rotation: half of each axis on either side of the center.
 */
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// An ellipse given by its center and axes, the major one along x before RotationAngle
    /// degrees of rotation.
    /// </summary>
    public class ROIEllipse : ROIShape
    {
        public ROIEllipse()
        {
            Center = new XYPoint();
        }

        public ROIEllipse(ROIEllipse other)
        {
            Center = new XYPoint(other.Center.X, other.Center.Y);
            MajorAxisLength = other.MajorAxisLength;
            MinorAxisLength = other.MinorAxisLength;
            RotationAngle = other.RotationAngle;
        }

        public override ROIShapeType ShapeType
        {
            get { return ROIShapeType.Ellipse; }
        }

        public XYPoint Center { get; set; }

        public double MajorAxisLength { get; set; }

        public double MinorAxisLength { get; set; }

        public double RotationAngle { get; set; }

        /// <summary>
        /// Example: center (100, 50), major axis 40 and minor axis 20 give Left 80, Top 40, Right
        /// 120 and Bottom 60. RotationAngle plays no part in these edges.
        /// </summary>
        public double Left
        {
            get { return Center.X - MajorAxisLength / 2; }
        }

        public double Top
        {
            get { return Center.Y - MinorAxisLength / 2; }
        }

        public double Right
        {
            get { return Center.X + MajorAxisLength / 2; }
        }

        public double Bottom
        {
            get { return Center.Y + MinorAxisLength / 2; }
        }

        /// <summary>
        /// Copies into the existing Center and keeps that object, where the copy constructor makes
        /// a new one.
        /// </summary>
        public void Set(ROIEllipse other)
        {
            Center.Set(other.Center);
            MajorAxisLength = other.MajorAxisLength;
            MinorAxisLength = other.MinorAxisLength;
            RotationAngle = other.RotationAngle;
        }

        public override ROIShape Clone()
        {
            return new ROIEllipse(this);
        }
    }
}
