/*
 * Edits a measure operand stored as a reference node in the model's PendingValue, and does not
 * subscribe to model property changes. Index, sub-field and operand edits change fields of the
 * current node in place and then push it. Every edit path returns early when the parameter is
 * locked or nothing changes.
 */
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    using BelveTor.Model;

    public class MeasureOperandValueViewModel_2 : ToolParameterViewModel
    {
        #region Fields
        private readonly GenericReferenceValue _genericReferenceValue;
        #endregion

        #region Constructors

        public MeasureOperandValueViewModel_2(DataValue parameter)
            : base(parameter)
        {
            _genericReferenceValue = parameter as GenericReferenceValue;
            if (_genericReferenceValue == null)
            {
                throw new System.InvalidOperationException("MeasureOperandValueViewModel_2 expected GenericReferenceValue in contructor");
            }
        }
        #endregion

        #region Auto Properties

        public GenericReferenceListVciNode ParameterValue
        {
            get { return _genericReferenceValue.PendingValue; }
            set
            {
                if (Parameter.IsLocked) return;
                // Equals is called on the current node, so PendingValue must be non-null here.
                if (_genericReferenceValue.PendingValue.Equals(value)) return;

                _genericReferenceValue.PendingValue = value;

                PushValueToServer("ParameterValue");
            }
        }

        private string _customSummaryValue;

        public int ElementIndex
        {
            get { return ParameterValue.OptionalIndex; }
            set
            {
                if (Parameter.IsLocked) return;
                // Indexes below 1 are ignored, so 0 or a negative value leaves the node as it is.
                if (value < 1) return;
                if (value == ParameterValue.OptionalIndex) return;

                // The node is changed in place, so the ParameterValue setter is not used and the
                // push is made directly.
                ParameterValue.OptionalIndex = value;

                PushValueToServer("ParameterValue");
            }
        }

        public int SubFieldIndex
        {
            get { return ParameterValue.OptionalSubFieldId; }
            set
            {
                if (Parameter.IsLocked) return;
                if (value == ParameterValue.OptionalSubFieldId) return;

                ParameterValue.OptionalSubFieldId = value;

                PushValueToServer("ParameterValue");
            }
        }

        public override string Summary
        {
            get
            {
                // The summary comes only from the text set on CustomSummaryValue, which is null
                // until it is set.
                return CustomSummaryValue;
            }
        }

        public string CustomSummaryValue
        {
            get { return _customSummaryValue; }
            set
            {
                if (_customSummaryValue != value)
                {
                    _customSummaryValue = value;
                    // Raises Summary, the property that shows this text, rather than
                    // CustomSummaryValue.
                    NotifyPropertyChanged("Summary");
                }
            }
        }

        public void UpdateParameterValue(int NumericID, int DataType)
        {
            if (Parameter.IsLocked) return;

            // One push covers both fields, and both are written when either differs. For example,
            // id 5 and type 2 against a stored 5 and 3 writes both and pushes once.
            if (ParameterValue.OperandNumericId == NumericID && ParameterValue.OptionalDataType == DataType) return;

            ParameterValue.OperandNumericId = NumericID;
            ParameterValue.OptionalDataType = DataType;

            PushValueToServer("ParameterValue");
        }
        #endregion
        #region Commands
        #endregion
    }
}
