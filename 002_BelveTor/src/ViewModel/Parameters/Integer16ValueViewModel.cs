/*
 * Edits a 16-bit whole-number value; edits outside the value's limits are dropped, and the summary
 * adds the translated units.
 */
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A short whole-number setting.
    /// </summary>
    public class Integer16ValueViewModel : NumericValueViewModel<short>
    {
        public Integer16ValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }
    }
}
