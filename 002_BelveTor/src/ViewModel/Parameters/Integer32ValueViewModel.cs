/*
 * Edits a 32-bit whole-number value with its limits and units; when made from layout data, the
 * layout item gives the name shown instead of the value's own.
 */
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A whole-number setting.
    /// </summary>
    public class Integer32ValueViewModel : NumericValueViewModel<int>
    {
        public Integer32ValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }

        public Integer32ValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }
    }
}
