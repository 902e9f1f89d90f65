/*
 * Holds a measure tool's chosen operand and the operands the user can choose from. Format writes
 * the three numbers and drops the name; Parse reads them back and takes the name from
 * PossibleEntries, so that list must be set before the value arrives for the name to be found.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The operand a measure tool takes, out of the possible ones the sensor offers; sent as
    /// "toolId,operandNumericId,elementIndex".
    /// </summary>
    public class MeasureOperandValue : DataValue<MeasureOperandObject>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.MeasureOperand; }
        }

        private List<MeasureOperandObject> _PossibleEntries = new List<MeasureOperandObject>();

        public MeasureOperandValue(string textID) : base(textID)
        {
        }

        public IEnumerable<MeasureOperandObject> PossibleEntries
        {
            get { return _PossibleEntries; }
            set
            {
                // The sequence is copied into a list of its own, so later changes to the caller's
                // collection do not show here; a null sequence makes ToList throw.
                _PossibleEntries = value.ToList();
                FirePropertyChanged("PossibleEntries");
            }
        }

        protected override string Format(MeasureOperandObject value)
        {
            return value == null ? "" : string.Join(",", value.ToolId.ToString(CultureInfo.InvariantCulture),
                value.OperandNumericId.ToString(CultureInfo.InvariantCulture), value.ElementIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The operand's name comes from the possible entry with the same tool and result.
        /// </summary>
        protected override MeasureOperandObject Parse(string text)
        {
            string[] f = text.Split(',');
            var value = new MeasureOperandObject
            {
                ToolId = ushort.Parse(f[0], CultureInfo.InvariantCulture),
                OperandNumericId = int.Parse(f[1], CultureInfo.InvariantCulture),
                ElementIndex = int.Parse(f[2], CultureInfo.InvariantCulture),
            };
            // The element index plays no part in the match: "3,7,2" takes the name of the first
            // entry with tool 3 and result 7, whatever its index, or "" when no entry has them.
            MeasureOperandObject entry = _PossibleEntries.FirstOrDefault(e => e.ToolId == value.ToolId && e.OperandNumericId == value.OperandNumericId);
            value.TextID = entry != null ? entry.TextID : "";
            return value;
        }
    }
}
