/*
 * Holds a tool's chosen operands and the operands the user can choose from, and converts the
 * chosen ones to and from text. PossibleEntries keeps the sequence it is given without copying it,
 * and tells listeners of each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The operands a tool takes, out of the possible ones the sensor offers; sent as operands
    /// separated by ';', each "numericId,index,regex,member,toolId" with regex URI-escaped.
    /// </summary>
    public class OperandListValue : DataValue<IEnumerable<OperandListItem>>
    {
        private IEnumerable<OperandListItem> _PossibleEntries = new OperandListItem[0];

        public OperandListValue(string textID) : base(textID)
        {
        }

        public IEnumerable<OperandListItem> PossibleEntries
        {
            get { return _PossibleEntries; }
            set
            {
                _PossibleEntries = value;
                FirePropertyChanged("PossibleEntries");
            }
        }

        protected override string Format(IEnumerable<OperandListItem> value)
        {
            if (value == null)
                return "";
            // Escaping the regex keeps any ',' or ';' in it from splitting the text: tool 12,
            // result 5, index 0, regex "a,b", member 0 is written "5,0,a%2Cb,0,12".
            return string.Join(";", value.Select(i => string.Join(",",
                i.OperandNumericId.ToString(CultureInfo.InvariantCulture), i.OptionalIndex.ToString(CultureInfo.InvariantCulture),
                Uri.EscapeDataString(i.OptionalRegex), i.OptionalMember.ToString(CultureInfo.InvariantCulture), i.ToolId.ToString(CultureInfo.InvariantCulture))));
        }

        protected override IEnumerable<OperandListItem> Parse(string text)
        {
            // Empty operands between ';' are dropped, but the ',' split keeps empty fields, so an
            // empty regex still holds its place.
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Split(','))
                .Select(f => new OperandListItem(int.Parse(f[0], CultureInfo.InvariantCulture), int.Parse(f[1], CultureInfo.InvariantCulture),
                    Uri.UnescapeDataString(f[2]), ushort.Parse(f[3], CultureInfo.InvariantCulture), ushort.Parse(f[4], CultureInfo.InvariantCulture)))
                .ToList();
        }
    }
}
