using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A range of decimals (a test's limits): each bound edited on its own; a lower bound above
    /// the upper one is refused.
    /// </summary>
    public class FloatRangeValueViewModel : ValueViewModel<FloatRange>
    {
        public FloatRangeValueViewModel(DataValue parameter)
            : base(parameter)
        {
            // The bounds are edited on their own, so they change with the value (the sensor's included).
            PropertyChanged += (s, e) => { if (e.PropertyName == "ParameterValue") { NotifyPropertyChanged("Lower"); NotifyPropertyChanged("Upper"); } };
        }

        public float Lower
        {
            get { return ParameterValue == null ? 0 : ParameterValue.Lower; }
            set { ParameterValue = new FloatRange { Lower = value, Upper = Upper }; }
        }

        public float Upper
        {
            get { return ParameterValue == null ? 0 : ParameterValue.Upper; }
            set { ParameterValue = new FloatRange { Lower = Lower, Upper = value }; }
        }

        protected override bool Accepts(FloatRange value)
        {
            return value.Lower <= value.Upper;
        }
    }

    /// <summary>
    /// A range of whole numbers, edited like FloatRangeValueViewModel.
    /// </summary>
    public class Integer32RangeValueViewModel : ValueViewModel<Integer32Range>
    {
        public Integer32RangeValueViewModel(DataValue parameter)
            : base(parameter)
        {
            // The bounds are edited on their own, so they change with the value (the sensor's included).
            PropertyChanged += (s, e) => { if (e.PropertyName == "ParameterValue") { NotifyPropertyChanged("Lower"); NotifyPropertyChanged("Upper"); } };
        }

        public int Lower
        {
            get { return ParameterValue == null ? 0 : ParameterValue.Lower; }
            set { ParameterValue = new Integer32Range { Lower = value, Upper = Upper }; }
        }

        public int Upper
        {
            get { return ParameterValue == null ? 0 : ParameterValue.Upper; }
            set { ParameterValue = new Integer32Range { Lower = Lower, Upper = value }; }
        }

        protected override bool Accepts(Integer32Range value)
        {
            return value.Lower <= value.Upper;
        }
    }

    /// <summary>
    /// A range of doubles: the model holds no such value yet, so it is shown by its summary only.
    /// </summary>
    public class DoubleRangeValueViewModel : ToolParameterViewModel
    {
        public DoubleRangeValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }
    }
}
