/*
 * Holds the math tool's results as bindable state. The operator is held as two EnumerationValue
 * fields, and the result comes in three typed slots, bool, float and int, with a ToolStatus. There
 * are matching display forms: BoolResult as a language resource and FloatResult and IntResult as
 * strings. The class does not choose which slot applies or keep texts in step with values; both
 * are done outside.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The math tool's operator and results, and the values they come from.
    /// </summary>
    public class MathDetails : ToolDetails
    {
        private EnumerationValue _OperatorType;
        public EnumerationValue OperatorType
        {
            get { return _OperatorType; }
            set { Set(() => OperatorType, ref _OperatorType, value); }
        }

        private EnumerationValue _OperatorDual;
        public EnumerationValue OperatorDual
        {
            get { return _OperatorDual; }
            set { Set(() => OperatorDual, ref _OperatorDual, value); }
        }

        /// <summary>
        /// ResultBool, ResultFloat and ResultInt sit side by side; nothing here marks which one is
        /// valid.
        /// </summary>
        private BooleanValue _ResultBool;
        public BooleanValue ResultBool
        {
            get { return _ResultBool; }
            set { Set(() => ResultBool, ref _ResultBool, value); }
        }

        private FloatValue _ResultFloat;
        public FloatValue ResultFloat
        {
            get { return _ResultFloat; }
            set { Set(() => ResultFloat, ref _ResultFloat, value); }
        }

        private Integer32Value _ResultInt;
        public Integer32Value ResultInt
        {
            get { return _ResultInt; }
            set { Set(() => ResultInt, ref _ResultInt, value); }
        }

        private EnumerationValue _ToolStatus;
        public EnumerationValue ToolStatus
        {
            get { return _ToolStatus; }
            set { Set(() => ToolStatus, ref _ToolStatus, value); }
        }

        /// <summary>
        /// Display form of ResultBool, held as an ILanguageResource rather than a string.
        /// </summary>
        private ILanguageResource _BoolResult;
        public ILanguageResource BoolResult
        {
            get { return _BoolResult; }
            set { Set(() => BoolResult, ref _BoolResult, value); }
        }

        /// <summary>
        /// Display texts of ResultFloat and ResultInt, set separately from those values.
        /// </summary>
        private string _FloatResult;
        public string FloatResult
        {
            get { return _FloatResult; }
            set { Set(() => FloatResult, ref _FloatResult, value); }
        }

        private string _IntResult;
        public string IntResult
        {
            get { return _IntResult; }
            set { Set(() => IntResult, ref _IntResult, value); }
        }
    }
}
