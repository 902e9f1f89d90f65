using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// An on/off setting, edited with a check box.
    /// </summary>
    public class BooleanValueViewModel : ValueViewModel<bool>
    {
        private bool _isEnabledDisabled = true;

        public BooleanValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }

        public BooleanValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }

        /// <summary>
        /// False shows the check box without letting it be changed.
        /// </summary>
        public bool IsEnabledDisabled
        {
            get { return _isEnabledDisabled; }
            set { Set(ref _isEnabledDisabled, value); }
        }
    }
}
