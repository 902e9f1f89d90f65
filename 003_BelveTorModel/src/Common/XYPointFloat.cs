/*
 * Holds a point as two floats, convertible to and from a WPF Point, with a distance and arithmetic
 * operators that each return a new point and leave their operands unchanged.
 */
using System;
using System.Windows;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// A point in image pixels held as floats (the nodes of a bead's line).
    /// </summary>
    public class XYPointFloat
    {
        public XYPointFloat()
        {
        }

        public XYPointFloat(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Narrows the Point's doubles to float, so any precision beyond float is lost.
        /// </summary>
        public XYPointFloat(Point point)
            : this((float)point.X, (float)point.Y)
        {
        }

        /// <summary>
        /// Gives an independent copy; XYPointFloatList.UpdateFrom copies its points this way.
        /// </summary>
        public XYPointFloat(XYPointFloat other)
            : this(other.X, other.Y)
        {
        }

        public float X { get; set; }

        public float Y { get; set; }

        public Point Get()
        {
            return new Point(X, Y);
        }

        /// <summary>
        /// Euclidean distance, worked in float and then through Math.Sqrt; for example, (0,0) to
        /// (3,4) gives 5.
        /// </summary>
        public float distance(XYPointFloat other)
        {
            float dx = X - other.X;
            float dy = Y - other.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static XYPointFloat operator +(XYPointFloat a, XYPointFloat b)
        {
            return new XYPointFloat(a.X + b.X, a.Y + b.Y);
        }

        public static XYPointFloat operator -(XYPointFloat a, XYPointFloat b)
        {
            return new XYPointFloat(a.X - b.X, a.Y - b.Y);
        }

        public static XYPointFloat operator *(XYPointFloat a, float factor)
        {
            return new XYPointFloat(a.X * factor, a.Y * factor);
        }

        /// <summary>
        /// A zero divisor follows float rules and gives infinity or NaN, not an exception.
        /// </summary>
        public static XYPointFloat operator /(XYPointFloat a, float divisor)
        {
            return new XYPointFloat(a.X / divisor, a.Y / divisor);
        }
    }
}
