using System;
using System.Collections.Generic;
using BelveTor.Model.Common;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// What a path region may be: its shapes, the area its points stay in, and its widths (a
    /// multiple of WidthModulus between MinimumWidth and MaximumWidth).
    /// </summary>
    public class ROIPathRules : ROIAreaRules
    {
        public List<ROIShapeType> AllowedPaths { get; set; } = new List<ROIShapeType> { ROIShapeType.Line, ROIShapeType.Arc };

        public uint MinimumWidth { get; set; } = 1;

        public uint MaximumWidth { get; set; } = uint.MaxValue;

        public uint WidthModulus { get; set; } = 1;

        public ROIMeaningType Meaning { get; set; }

        /// <summary>Takes every rule of the other rules.</summary>
        public void Copy(ROIPathRules other)
        {
            AllowedPaths = new List<ROIShapeType>(other.AllowedPaths);
            Meaning = other.Meaning;
            CopyArea(other);
            MinimumWidth = other.MinimumWidth;
            MaximumWidth = other.MaximumWidth;
            WidthModulus = other.WidthModulus;
        }

        /// <summary>The dragged start moved into the area; the end stays where it is.</summary>
        public XYPoint ValidateStartPoint(XYPoint start, XYPoint end)
        {
            return ValidatePointXorY(ValidatePointXorY(start, end, 1), end, 0);
        }

        /// <summary>The dragged end moved into the area; the start stays where it is.</summary>
        public XYPoint ValidateEndPoint(XYPoint start, XYPoint end)
        {
            return ValidatePointXorY(ValidatePointXorY(end, start, 1), start, 0);
        }

        /// <summary>
        /// The moved line shifted back, as a whole (same length, angle and width), until both its
        /// ends lie in the area.
        /// </summary>
        public ROILine ValidateMoveShape(ROILine line)
        {
            double dx = Shift(Math.Min(line.Start.X, line.End.X), Math.Max(line.Start.X, line.End.X), MinimumX, MaximumX);
            double dy = Shift(Math.Min(line.Start.Y, line.End.Y), Math.Max(line.Start.Y, line.End.Y), MinimumY, MaximumY);
            ROILine moved = new ROILine(line);
            moved.Start.Set(new XYPoint(line.Start.X + dx, line.Start.Y + dy));
            moved.End.Set(new XYPoint(line.End.X + dx, line.End.Y + dy));
            return moved;
        }

        private static double Shift(double low, double high, double minimum, double maximum)
        {
            if (low < minimum)
                return minimum - low;
            return high > maximum ? maximum - high : 0;
        }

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
    }
}
