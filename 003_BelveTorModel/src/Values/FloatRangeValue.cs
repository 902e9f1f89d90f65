namespace BelveTor.Model.Values
{
    /// <summary>
    /// A range of numbers, lower and upper bound included.
    /// </summary>
    public class FloatRange
    {
        public float Lower { get; set; }

        public float Upper { get; set; }
    }

    /// <summary>
    /// A range sent as "lower,upper": a test's limits, or the span a result covers.
    /// </summary>
    public class FloatRangeValue : DataValue<FloatRange>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.FLOAT_RANGE; }
        }

        public FloatRangeValue(string textID) : base(textID)
        {
        }

        protected override string Format(FloatRange value)
        {
            return value == null ? "" : RecordListValue<FloatRange>.FormatFields(value.Lower, value.Upper);
        }

        protected override FloatRange Parse(string text)
        {
            float[] fields = RecordListValue<FloatRange>.ParseFields(text);
            return new FloatRange { Lower = fields[0], Upper = fields[1] };
        }
    }
}
