/*
 * Turns a tool's recent results between their wire text and a collection of StatisticsEntry
 * objects, one entry per ';'-separated group. Format writes each value with "R" in invariant
 * culture so that it reads back exactly. Parse drops empty groups, so "" gives an empty
 * collection, and a flag counts as set only when its text is exactly "1": "2.5,1,0,1" is 2.5,
 * active, not a minimum, a maximum.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BelveTor.Model.Common;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The recent results of a tool, sent as entries separated by ';', each "value,active,min,max"
    /// with 1 or 0 for the three flags.
    /// </summary>
    public abstract class StatisticsValue : DataValue<ObservableCollection<StatisticsEntry>>
    {
        protected StatisticsValue(string textID) : base(textID)
        {
        }

        protected override string Format(ObservableCollection<StatisticsEntry> value)
        {
            if (value == null)
                return "";
            return string.Join(";", value.Select(e => string.Join(",", e.Value.ToString("R", CultureInfo.InvariantCulture),
                e.IsActive ? "1" : "0", e.IsHistoryMinimum ? "1" : "0", e.IsHistoryMaximum ? "1" : "0")));
        }

        protected override ObservableCollection<StatisticsEntry> Parse(string text)
        {
            return new ObservableCollection<StatisticsEntry>(text.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(','))
                .Select(f => new StatisticsEntry(double.Parse(f[0], CultureInfo.InvariantCulture), f[1] == "1", f[2] == "1", f[3] == "1")));
        }
    }
}
