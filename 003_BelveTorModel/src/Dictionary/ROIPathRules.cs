using System;
using System.Collections.Generic;
using BelveTor.Model.Common;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// What a path region may be: its shapes, the area its points stay in, and its widths (a
    /// multiple of WidthModulus between MinimumWidth and MaximumWidth).
    /// </summary>
    public class ROIPathRules
    {
        public List<ROIShapeType> AllowedPaths { get; set; } = new List<ROIShapeType> { ROIShapeType.Line, ROIShapeType.Arc };

        public double MinimumX { get; set; }

        public double MinimumY { get; set; }

        public double MaximumX { get; set; } = double.MaxValue;

        public double MaximumY { get; set; } = double.MaxValue;

        public uint MinimumWidth { get; set; } = 1;

        public uint MaximumWidth { get; set; } = uint.MaxValue;

        public uint WidthModulus { get; set; } = 1;

        /// <summary>
        /// The point with its x (xOrY 1) or y (0) moved into the area. The other end of the path
        /// is where it comes from and isn't moved.
        /// </summary>
        public XYPoint ValidatePointXorY(XYPoint point, XYPoint otherEnd, int xOrY)
        {
            return xOrY == 1
                ? new XYPoint(Clamp(point.X, MinimumX, MaximumX), point.Y)
                : new XYPoint(point.X, Clamp(point.Y, MinimumY, MaximumY));
        }

        /// <summary>
        /// The nearest allowed width: within the range and rounded down to a multiple of
        /// WidthModulus.
        /// </summary>
        public uint ValidateWidth(uint width)
        {
            uint modulus = Math.Max(1u, WidthModulus);
            width = Math.Min(Math.Max(width, MinimumWidth), MaximumWidth);
            return Math.Max(width - width % modulus, MinimumWidth);
        }

        /// <summary>
        /// Gives the arc an allowed width and keeps its center in the area (when keepCenterInside).
        /// </summary>
        public void ValidateArcROI(ref ROIArc arc, bool keepCenterInside)
        {
            arc.Width = ValidateWidth(arc.Width);
            if (keepCenterInside)
                arc.Center.Set(new XYPoint(Clamp(arc.Center.X, MinimumX, MaximumX), Clamp(arc.Center.Y, MinimumY, MaximumY)));
        }

        /// <summary>
        /// Takes the new radius and width when the arc's inner edge stays outside its center;
        /// otherwise keeps the current arc's.
        /// </summary>
        public void ValidateArcROIRadius(ref ROIArc arc, ROIArc current)
        {
            arc.Width = ValidateWidth(arc.Width);
            if (arc.Radius - arc.Width / 2.0 < 0)
            {
                arc.Radius = current.Radius;
                arc.Width = current.Width;
            }
        }

        private static double Clamp(double value, double minimum, double maximum)
        {
            return Math.Min(Math.Max(value, minimum), maximum);
        }
    }
}
