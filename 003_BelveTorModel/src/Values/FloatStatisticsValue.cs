namespace BelveTor.Model.Values
{
    public class FloatStatisticsValue : StatisticsValue
    {
        public FloatStatisticsValue(string textID) : base(textID)
        {
        }
    }
}
