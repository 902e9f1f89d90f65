/*
 * A list row that shows one float bead length as text. The base's hooks fill Length: SetValue
 * formats the number with group separators, and ClearValue puts in OmittedString.
 */
using BelveTor.Common.Extensions;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// One row of a bead region's length list.
    /// </summary>
    public class BeadLength : ResultsListItemViewModel<float>
    {
        private string _Length;
        public string Length
        {
            get { return _Length; }
            set { Set(ref _Length, value, "Length"); }
        }

        protected override void SetValue(float value)
        {
            // When transformSettings is null the length always gets two decimal digits; otherwise
            // the settings' PrecisionDecimalDigits decides.
            Length = value.ToStringForDisplay(GroupSeparator.On, transformSettings == null ? 2 : transformSettings.PrecisionDecimalDigits);
        }

        protected override void ClearValue()
        {
            Length = OmittedString;
        }
    }
}
