using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A decimal setting of double precision.
    /// </summary>
    public class DoubleValueViewModel : NumericValueViewModel<double>
    {
        public DoubleValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }
    }
}
