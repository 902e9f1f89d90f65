/*
 * Holds a list of 2-D points written as "x,y;x,y" text, with separate X and Y limits that the
 * WithinLimits methods check inclusively. The constructor sets both limits to the full float
 * range, so every finite coordinate passes until narrower limits are assigned.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A list of points, sent as "x,y" pairs separated by ';', each coordinate within its limits.
    /// </summary>
    public class FloatPointListValue : DataValue<List<FloatPointListValue.FloatPoint>>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.FLOATPOINT_LIST; }
        }

        public class FloatPoint
        {
            public float X { get; set; }

            public float Y { get; set; }
        }

        public FloatPointListValue(string textID) : base(textID)
        {
            XLimits = new NumericLimits<float>(float.MinValue, float.MaxValue);
            YLimits = new NumericLimits<float>(float.MinValue, float.MaxValue);
        }

        /// <summary>
        /// The features of the sensor the value comes from.
        /// </summary>
        public FeatureFlags DataValueFeatureFlags { get; set; } = new FeatureFlags();

        public NumericLimits<float> XLimits { get; set; }

        public NumericLimits<float> YLimits { get; set; }

        public bool WithinXLimits(float x)
        {
            return x >= XLimits.MinValue && x <= XLimits.MaxValue;
        }

        public bool WithinYLimits(float y)
        {
            return y >= YLimits.MinValue && y <= YLimits.MaxValue;
        }

        /// <summary>
        /// True only when each coordinate lies within its own axis limits.
        /// </summary>
        public bool WithinLimits(float x, float y)
        {
            return WithinXLimits(x) && WithinYLimits(y);
        }

        protected override string Format(List<FloatPoint> value)
        {
            // The round-trip "R" format keeps each float exact when it is parsed back; the points
            // (1.5, 2) and (0, -3) give "1.5,2;0,-3".
            return value == null ? "" : string.Join(";", value.Select(p =>
                p.X.ToString("R", CultureInfo.InvariantCulture) + "," + p.Y.ToString("R", CultureInfo.InvariantCulture)));
        }

        protected override List<FloatPoint> Parse(string text)
        {
            // Empty segments from a trailing or doubled ';' are skipped, so empty text yields an
            // empty list; a segment without a comma makes f[1] throw.
            return text.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(','))
                .Select(f => new FloatPoint { X = float.Parse(f[0], CultureInfo.InvariantCulture), Y = float.Parse(f[1], CultureInfo.InvariantCulture) })
                .ToList();
        }
    }
}
