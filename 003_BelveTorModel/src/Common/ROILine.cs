using System;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// A straight path from Start to End, Width pixels wide.
    /// </summary>
    public class ROILine : ROIShape
    {
        private ROIShapeType _ShapeType;

        public ROILine()
            : this(ROIShapeType.Line)
        {
        }

        public ROILine(ROIShapeType shapeType)
        {
            _ShapeType = shapeType;
            Start = new XYPoint();
            End = new XYPoint();
        }

        public ROILine(ROILine other)
        {
            _ShapeType = other._ShapeType;
            Start = new XYPoint(other.Start.X, other.Start.Y);
            End = new XYPoint(other.End.X, other.End.Y);
            Width = other.Width;
        }

        /// <summary>Takes the other line's type, ends and width.</summary>
        public void Set(ROILine other)
        {
            _ShapeType = other._ShapeType;
            Start.Set(other.Start);
            End.Set(other.End);
            Width = other.Width;
        }

        public override ROIShapeType ShapeType
        {
            get { return _ShapeType; }
        }

        public XYPoint Start { get; private set; }

        public XYPoint End { get; private set; }

        public uint Width { get; set; }

        /// <summary>
        /// The direction from Start to End, in degrees.
        /// </summary>
        public double GetLineAngleDegrees()
        {
            return Math.Atan2(End.Y - Start.Y, End.X - Start.X) * 180 / Math.PI;
        }

        /// <summary>
        /// The length, at least 1, so it can be divided by.
        /// </summary>
        public double GetSafeLineLength()
        {
            double dx = End.X - Start.X, dy = End.Y - Start.Y;
            return Math.Max(1, Math.Sqrt(dx * dx + dy * dy));
        }

        public override ROIShape Clone()
        {
            return new ROILine(this);
        }
    }
}
