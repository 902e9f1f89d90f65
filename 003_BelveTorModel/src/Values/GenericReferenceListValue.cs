using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A tool input that refers to several values of the inspection (the operands of a logic
    /// tool, the output it drives); the references are sent separated by ';'. The pending list is
    /// the client's own copy, edited in place and then pushed.
    /// </summary>
    public class GenericReferenceListValue : DataValue<List<GenericReferenceListVciNode>>
    {
        private bool _Duplicated;

        public GenericReferenceListValue(string textID) : base(textID)
        {
        }

        /// <summary>
        /// Set when another tool of the inspection refers to the same output (see
        /// Inspection.UpdateLogicToolWarnings).
        /// </summary>
        public bool Duplicated
        {
            get { return _Duplicated; }
            set
            {
                if (_Duplicated == value)
                    return;
                _Duplicated = value;
                FirePropertyChanged("Duplicated");
            }
        }

        public override void SetValueFromServer(string text)
        {
            base.SetValueFromServer(text);
            PendingValue = new List<GenericReferenceListVciNode>(ActualValue);
        }

        protected override string Format(List<GenericReferenceListVciNode> value)
        {
            return value == null ? "" : string.Join(";", value.Select(n => n.ToString()));
        }

        protected override List<GenericReferenceListVciNode> Parse(string text)
        {
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(GenericReferenceListVciNode.Parse).ToList();
        }
    }
}
