/*
 * Holds the logic tool's result as typed values, ResultBool and ToolStatus, plus BoolResult, a
 * language resource for showing the outcome. The class does not derive BoolResult from ResultBool;
 * both are set from outside.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The logic tool's result and the values it comes from.
    /// </summary>
    public class LogicDetails : ToolDetails
    {
        private BooleanValue _ResultBool;
        public BooleanValue ResultBool
        {
            get { return _ResultBool; }
            set { Set(() => ResultBool, ref _ResultBool, value); }
        }

        private EnumerationValue _ToolStatus;
        public EnumerationValue ToolStatus
        {
            get { return _ToolStatus; }
            set { Set(() => ToolStatus, ref _ToolStatus, value); }
        }

        /// <summary>
        /// Display form of the result, apart from the BooleanValue in ResultBool.
        /// </summary>
        private ILanguageResource _BoolResult;
        public ILanguageResource BoolResult
        {
            get { return _BoolResult; }
            set { Set(() => BoolResult, ref _BoolResult, value); }
        }
    }
}
