/*
 * Exposes a float statistics parameter as read-only. ParameterValue returns the model object
 * itself rather than a pending value, and there is no setter or push. Every property change on the
 * model re-raises ParameterValue, so bindings read the statistics again.
 */
using System.ComponentModel;

using BelveTor.Common.WeakEvents;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel.Parameters
{
    public class FloatStatisticsValueViewModel : ToolParameterViewModel
    {
        #region Fields
        private readonly FloatStatisticsValue _statisticsValue;
        #endregion

        #region Constructors

        public FloatStatisticsValueViewModel(DataValue parameter)
            : base(parameter)
        {
            _statisticsValue = parameter as FloatStatisticsValue;
            if (_statisticsValue == null)
            {
                throw new System.InvalidOperationException("FloatStatisticsValueViewModel expected FloatStatisticsValue in contructor");
            }

            Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is not checked; each model change causes one refresh.
            NotifyPropertyChanged(() => ParameterValue);
        }

        #endregion

        #region Auto Properties

        public FloatStatisticsValue ParameterValue
        {
            get { return _statisticsValue; }
        }

        #endregion
    }
}
