/*
 * A statistics value that differs from StatisticsValue only by reporting
 * ObjectType.Integer32StatisticsValue as its object type.
 */
namespace BelveTor.Model.Values
{
    public class Int32StatisticsValue : StatisticsValue
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Integer32StatisticsValue; }
        }

        public Int32StatisticsValue(string textID) : base(textID)
        {
        }
    }
}
