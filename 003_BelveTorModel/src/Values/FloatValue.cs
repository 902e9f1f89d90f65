/*
 * A float NumericValue whose limits start at the full float range; Format writes round-trip "R"
 * text in invariant culture so the number is not altered in transit.
 */
using System.Globalization;

namespace BelveTor.Model.Values
{
    public class FloatValue : NumericValue<float>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Float; }
        }

        public FloatValue(string textID) : base(textID, float.MinValue, float.MaxValue)
        {
        }

        protected override string Format(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
