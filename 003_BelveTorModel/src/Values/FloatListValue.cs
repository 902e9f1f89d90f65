/*
 * Stores a list of floats as a RecordListValue whose records each have a single field; ToFields
 * wraps one number and FromFields takes the first field back.
 */
namespace BelveTor.Model.Values
{
    /// <summary>
    /// A list of numbers, sent separated by ';'.
    /// </summary>
    public class FloatListValue : RecordListValue<float>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.FloatList; }
        }

        public FloatListValue(string textID) : base(textID)
        {
        }

        protected override float[] ToFields(float record)
        {
            return new[] { record };
        }

        protected override float FromFields(float[] fields)
        {
            return fields[0];
        }
    }
}
