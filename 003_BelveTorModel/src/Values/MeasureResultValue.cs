/*
 * Converts a measure tool's result point to and from text, borrowing the static field helpers of
 * RecordListValue so the point is written like one record of a record list.
 */
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The point a measure tool computed, sent as "x,y" in image pixels.
    /// </summary>
    public class MeasureResultValue : DataValue<MeasureResultValue.MeasureResult_T>
    {
        public class MeasureResult_T
        {
            public XYPointFloat ResultPoint;
        }

        public MeasureResultValue(string textID) : base(textID)
        {
        }

        protected override string Format(MeasureResult_T value)
        {
            return value == null ? "" : RecordListValue<MeasureResult_T>.FormatFields(value.ResultPoint.X, value.ResultPoint.Y);
        }

        protected override MeasureResult_T Parse(string text)
        {
            // Only the first two parsed fields are used, as X then Y.
            float[] f = RecordListValue<MeasureResult_T>.ParseFields(text);
            return new MeasureResult_T { ResultPoint = new XYPointFloat(f[0], f[1]) };
        }
    }
}
