namespace BelveTor.Model.Values
{
    /// <summary>
    /// What a measure tool measures from: the result OperandNumericId (named TextID) of the tool
    /// ToolId, and which of its elements (from 1).
    /// </summary>
    public class MeasureOperandObject
    {
        public ushort ToolId { get; set; }

        public int OperandNumericId { get; set; }

        public int ElementIndex { get; set; }

        public string TextID { get; set; }
    }
}
