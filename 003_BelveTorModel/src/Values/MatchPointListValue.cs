using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One match of the taught pattern: its center in image pixels and its rotation in degrees.
    /// </summary>
    public class MatchPoint
    {
        public XYPoint Center { get; set; }

        public float RotationDegrees { get; set; }

        /// <summary>
        /// The calibration the match is shown in.
        /// </summary>
        public TransformSettings transformSettings;
    }

    /// <summary>
    /// The matches a tool found, each "x,y,rotation".
    /// </summary>
    public class MatchPointListValue : RecordListValue<MatchPoint>
    {
        public MatchPointListValue(string textID) : base(textID)
        {
        }

        protected override float[] ToFields(MatchPoint record)
        {
            return new[] { (float)record.Center.X, (float)record.Center.Y, record.RotationDegrees };
        }

        protected override MatchPoint FromFields(float[] fields)
        {
            return new MatchPoint { Center = new XYPoint(fields[0], fields[1]), RotationDegrees = fields[2] };
        }
    }
}
