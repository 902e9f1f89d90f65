namespace BelveTor.Model.Values
{
    public class Int32StatisticsValue : StatisticsValue
    {
        public Int32StatisticsValue(string textID) : base(textID)
        {
        }
    }
}
