/*
 * View model for a single-precision decimal setting, made either from a bare value or from a
 * layout entry.
 */
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A decimal setting.
    /// </summary>
    public class FloatValueViewModel : NumericValueViewModel<float>
    {
        public FloatValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }

        public FloatValueViewModel(LayoutData layoutData)
            : this(layoutData.DataValue)
        {
            // As in BooleanValueViewModel, the layout entry's item becomes the language override.
            LanguageOverride = layoutData.LayoutItem;
        }
    }
}
