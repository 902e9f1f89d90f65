using System;
using BelveTor.Model.Common;

namespace BelveTor.ControlLibrary.UserControls
{
    /// <summary>
    /// The band of sample points along one cubic arc of a bead line: Height rows across the band
    /// (the span) by Width columns along the arc, samplesPerPixel apart in both directions.
    /// FWWidth is the column count the sensor takes for the arc (one per pixel).
    /// </summary>
    internal class CubicArcROI
    {
        private readonly CubicArcSegment2D _Segment;
        private readonly float _SamplesPerPixel;

        public CubicArcROI(CubicArcSegment2D segment, int span, float samplesPerPixel)
        {
            _Segment = segment;
            _SamplesPerPixel = samplesPerPixel;
            Width = (int)Math.Ceiling(segment.Length * samplesPerPixel) + 1;
            FWWidth = (int)Math.Ceiling(segment.Length) + 1;
            Height = Math.Max(1, (int)Math.Ceiling(span * samplesPerPixel));
        }

        public int Width { get; private set; }

        public int FWWidth { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The sample at a row across the band (0 is one edge, Height - 1 the other) and a column
        /// along the arc (0 is its start).
        /// </summary>
        public XYPointFloat GetPoint(int row, int column)
        {
            float t = Math.Min(column / _SamplesPerPixel, _Segment.Length);
            float normal = _Segment.getGradientAngleAt(t) + (float)(Math.PI / 2.0);
            float offset = (row - (Height - 1) / 2f) / _SamplesPerPixel;
            return _Segment.evaluateAt(t) + new XYPointFloat((float)Math.Cos(normal), (float)Math.Sin(normal)) * offset;
        }
    }
}
