/*
 * Holds a point as two settable doubles, starting at (0, 0) or at the given coordinates.
 */
namespace BelveTor.Model.Common
{
    /// <summary>
    /// A point in image pixels.
    /// </summary>
    public class XYPoint
    {
        public XYPoint()
        {
        }

        public XYPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Copies the coordinates rather than the reference, so the two points stay independent; a
        /// null other throws.
        /// </summary>
        public void Set(XYPoint other)
        {
            X = other.X;
            Y = other.Y;
        }
    }
}
