using System.Linq;
using BelveTor.Model.Inspections;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One operand of a math or logic tool: a result (OperandNumericId) of the tool ToolId (its
    /// lifetime ID), with an optional array index, a name pattern (OptionalRegex) picking several
    /// results, and the key of a member of a compound result (0 for the whole result).
    /// </summary>
    public class OperandListItem
    {
        public OperandListItem(int operandNumericId, int optionalIndex, string optionalRegex, ushort optionalMember, ushort toolId)
        {
            OperandNumericId = operandNumericId;
            OptionalIndex = optionalIndex;
            OptionalRegex = optionalRegex ?? "";
            OptionalMember = optionalMember;
            ToolId = toolId;
        }

        public int OperandNumericId { get; private set; }

        public int OptionalIndex { get; private set; }

        public string OptionalRegex { get; private set; }

        public ushort OptionalMember { get; set; }

        public ushort ToolId { get; private set; }

        /// <summary>Whether both items name the same operand.</summary>
        public bool NodeMatch(OperandListItem other)
        {
            return other.OperandNumericId == OperandNumericId && other.ToolId == ToolId && other.OptionalIndex == OptionalIndex &&
                   other.OptionalRegex == OptionalRegex && other.OptionalMember == OptionalMember;
        }

        /// <summary>The result the item names in the inspection; null when no tool has it.</summary>
        public DataValue FindValue(Inspection inspection)
        {
            return inspection.Tools.Where(t => t.InstanceLifeTimeID == ToolId).SelectMany(t => t.Values)
                .FirstOrDefault(v => v.NumericID == OperandNumericId);
        }
    }
}
