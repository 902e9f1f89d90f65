namespace BelveTor.Model.Values
{
    /// <summary>
    /// A tool input that refers to one value of the inspection (a measure tool's operand).
    /// </summary>
    public class GenericReferenceValue : DataValue<GenericReferenceListVciNode>
    {
        public GenericReferenceValue(string textID) : base(textID)
        {
        }

        protected override string Format(GenericReferenceListVciNode value)
        {
            return value == null ? "" : value.ToString();
        }

        protected override GenericReferenceListVciNode Parse(string text)
        {
            return text.Length == 0 ? null : GenericReferenceListVciNode.Parse(text);
        }
    }
}
