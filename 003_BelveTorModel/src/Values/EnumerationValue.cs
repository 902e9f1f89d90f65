using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One choice out of the entries the dictionary lists for the value; the sensor knows an
    /// entry by its numeric ID.
    /// </summary>
    public class EnumerationValue : DataValue<EnumerationEntry>
    {
        private readonly List<EnumerationEntry> _PossibleEntries;

        public EnumerationValue(string textID, IEnumerable<EnumerationEntry> possibleEntries) : base(textID)
        {
            _PossibleEntries = new List<EnumerationEntry>(possibleEntries);
        }

        public IEnumerable<EnumerationEntry> PossibleEntries
        {
            get { return _PossibleEntries; }
        }

        protected override string Format(EnumerationEntry value)
        {
            return value == null ? "" : value.NumericID.ToString(CultureInfo.InvariantCulture);
        }

        protected override EnumerationEntry Parse(string text)
        {
            return EnumerationEntry.Find(_PossibleEntries, text);
        }
    }

    /// <summary>
    /// A list of entries out of the dictionary's entries for the value, sent as comma separated
    /// numeric IDs.
    /// </summary>
    public class EnumListValue : DataValue<List<EnumerationEntry>>
    {
        private readonly List<EnumerationEntry> _PossibleEntries;

        public EnumListValue(string textID, IEnumerable<EnumerationEntry> possibleEntries) : base(textID)
        {
            _PossibleEntries = new List<EnumerationEntry>(possibleEntries);
        }

        protected override string Format(List<EnumerationEntry> value)
        {
            return value == null ? "" : string.Join(",", value.Select(e => e.NumericID.ToString(CultureInfo.InvariantCulture)));
        }

        protected override List<EnumerationEntry> Parse(string text)
        {
            return text.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(id => EnumerationEntry.Find(_PossibleEntries, id)).ToList();
        }
    }
}
