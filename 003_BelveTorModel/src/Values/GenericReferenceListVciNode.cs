using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One reference of a logic, math or measure tool to a value of the inspection: the value
    /// (OperandNumericId) of the tool whose lifetime ID is ToolId, with its kind (OptionalDataType:
    /// an object type, or a measure input type), and for list results the element (OptionalIndex,
    /// from 1) and its field (OptionalSubFieldId). Sent as its seven numbers separated by ','.
    /// </summary>
    public class GenericReferenceListVciNode
    {
        public GenericReferenceListVciNode(uint nodeType, ushort toolId, int operandNumericId, int optionalDataType)
            : this(nodeType, toolId, operandNumericId, optionalDataType, 0, 0, 0)
        {
        }

        public GenericReferenceListVciNode(uint nodeType, ushort toolId, int operandNumericId, int optionalDataType,
            int optionalIndex, int optionalSubFieldId, int optionalMember)
        {
            NodeType = nodeType;
            ToolId = toolId;
            OperandNumericId = operandNumericId;
            OptionalDataType = optionalDataType;
            OptionalIndex = optionalIndex;
            OptionalSubFieldId = optionalSubFieldId;
            OptionalMember = optionalMember;
        }

        /// <summary>What the node refers to: 0xA a constant of the tool itself, 0xB (11) a value of a tool.</summary>
        public uint NodeType { get; private set; }

        public ushort ToolId { get; private set; }

        public int OperandNumericId { get; set; }

        public int OptionalDataType { get; set; }

        public int OptionalIndex { get; set; }

        public int OptionalSubFieldId { get; set; }

        public int OptionalMember { get; private set; }

        public override string ToString()
        {
            return string.Join(",", new long[] { NodeType, ToolId, OperandNumericId, OptionalDataType, OptionalIndex, OptionalSubFieldId, OptionalMember }
                .Select(n => n.ToString(CultureInfo.InvariantCulture)));
        }

        public static GenericReferenceListVciNode Parse(string text)
        {
            int[] n = text.Split(',').Select(f => int.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            return new GenericReferenceListVciNode((uint)n[0], (ushort)n[1], n[2], n[3], n[4], n[5], n[6]);
        }
    }
}
