/*
 * A rotatable rectangle region of interest stored as a corner plus a size, with its center derived
 * from them. It copies into a new object or in place, and compares by value. Outside the
 * constructors, Corner is never replaced, so Center and Set change its coordinates.
 */
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// A rectangle given by its top-left corner and size, rotated by RotationAngle degrees about
    /// its center.
    /// </summary>
    public class ROIRectangle : ROIShape
    {
        public ROIRectangle()
        {
            Corner = new XYPoint();
        }

        public ROIRectangle(ROIRectangle other)
        {
            Corner = new XYPoint(other.Corner.X, other.Corner.Y);
            Width = other.Width;
            Height = other.Height;
            RotationAngle = other.RotationAngle;
        }

        public override ROIShapeType ShapeType
        {
            get { return ROIShapeType.Rectangle; }
        }

        public XYPoint Corner { get; private set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double RotationAngle { get; set; }

        /// <summary>
        /// Setting the center moves the rectangle and keeps its size.
        /// </summary>
        public XYPoint Center
        {
            // Each read builds a new point, so changing the returned point's X or Y does not move
            // the rectangle; corner (10, 20) with size 30×40 gives (25, 40).
            get { return new XYPoint(Corner.X + Width / 2, Corner.Y + Height / 2); }
            // Setting center (25, 40) on that 30×40 rectangle puts the corner back at (10, 20).
            set { Corner.Set(new XYPoint(value.X - Width / 2, value.Y - Height / 2)); }
        }

        public double Right
        {
            get { return Corner.X + Width; }
        }

        public double Bottom
        {
            get { return Corner.Y + Height; }
        }

        public void Set(ROIRectangle other)
        {
            Corner.Set(other.Corner);
            Width = other.Width;
            Height = other.Height;
            RotationAngle = other.RotationAngle;
        }

        public override ROIShape Clone()
        {
            return new ROIRectangle(this);
        }

        public override bool Equals(object obj)
        {
            // Equal only when the corner, size and angle all match exactly, with no tolerance.
            ROIRectangle other = obj as ROIRectangle;
            return other != null && other.Corner.X == Corner.X && other.Corner.Y == Corner.Y
                && other.Width == Width && other.Height == Height && other.RotationAngle == RotationAngle;
        }

        public override int GetHashCode()
        {
            // RotationAngle is left out, so rectangles that differ only in angle share a hash,
            // while equal rectangles still hash alike.
            return Corner.X.GetHashCode() ^ Corner.Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
        }
    }
}
