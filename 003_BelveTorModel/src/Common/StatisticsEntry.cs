namespace BelveTor.Model.Common
{
    /// <summary>
    /// One result of a tool's statistics: its value, whether it counts (the part was inspected
    /// with the test active), and whether it is the smallest or largest seen so far.
    /// </summary>
    public class StatisticsEntry
    {
        public StatisticsEntry(double value, bool isActive, bool isHistoryMinimum, bool isHistoryMaximum)
        {
            Value = value;
            IsActive = isActive;
            IsHistoryMinimum = isHistoryMinimum;
            IsHistoryMaximum = isHistoryMaximum;
        }

        public double Value { get; private set; }

        public bool IsActive { get; private set; }

        public bool IsHistoryMinimum { get; private set; }

        public bool IsHistoryMaximum { get; private set; }
    }
}
