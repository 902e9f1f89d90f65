/*
 * A StatisticsValue that reports the FloatStatisticsValue object type; all other behaviour comes
 * from its base class.
 */
namespace BelveTor.Model.Values
{
    public class FloatStatisticsValue : StatisticsValue
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.FloatStatisticsValue; }
        }

        public FloatStatisticsValue(string textID) : base(textID)
        {
        }
    }
}
