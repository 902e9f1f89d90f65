namespace BelveTor.Model.Values
{
    /// <summary>
    /// One operand of a math or logic tool: a result (OperandNumericId) of the tool ToolId, with
    /// an optional array index, a name pattern (OptionalRegex) picking several results, and a
    /// member of a compound result.
    /// </summary>
    public class OperandListItem
    {
        public OperandListItem(int operandNumericId, int optionalIndex, string optionalRegex, string optionalMember, ushort toolId)
        {
            OperandNumericId = operandNumericId;
            OptionalIndex = optionalIndex;
            OptionalRegex = optionalRegex ?? "";
            OptionalMember = optionalMember ?? "";
            ToolId = toolId;
        }

        public int OperandNumericId { get; private set; }

        public int OptionalIndex { get; private set; }

        public string OptionalRegex { get; private set; }

        public string OptionalMember { get; private set; }

        public ushort ToolId { get; private set; }
    }
}
