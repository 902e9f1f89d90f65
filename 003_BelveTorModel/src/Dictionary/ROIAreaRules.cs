/*
 * Holds the bounds a region's coordinates must stay in, plus the clamp its subclasses apply to
 * them. By default the area runs from zero to the largest double.
 */
using System;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// The area of the image a tool's region must stay in.
    /// </summary>
    public abstract class ROIAreaRules
    {
        public double MinimumX { get; set; }

        public double MinimumY { get; set; }

        public double MaximumX { get; set; } = double.MaxValue;

        public double MaximumY { get; set; } = double.MaxValue;

        protected void CopyArea(ROIAreaRules other)
        {
            MinimumX = other.MinimumX;
            MinimumY = other.MinimumY;
            MaximumX = other.MaximumX;
            MaximumY = other.MaximumY;
        }

        /// <summary>
        /// Applies Max then Min, so 5 in [0, 3] gives 3; when minimum exceeds maximum, maximum
        /// wins.
        /// </summary>
        protected static double Clamp(double value, double minimum, double maximum)
        {
            return Math.Min(Math.Max(value, minimum), maximum);
        }
    }
}
