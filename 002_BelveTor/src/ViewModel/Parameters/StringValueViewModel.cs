/*
 * Edits a text value and accepts any new text; when made from layout data, the layout item gives
 * the name shown instead of the value's own.
 */
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A text setting.
    /// </summary>
    public class StringValueViewModel : ValueViewModel<string>
    {
        public StringValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }

        public StringValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            LanguageOverride = layoutData.LayoutItem;
        }
    }
}
