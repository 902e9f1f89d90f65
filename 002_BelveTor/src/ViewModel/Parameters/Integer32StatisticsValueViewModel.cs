/*
 * Presents an Int32StatisticsValue parameter read-only. The raw value is exposed through
 * ParameterValue, and its actual entries are each wrapped in a StatisticsEntryViewModel. Any
 * change on the parameter is reported as a ParameterValue change.
 */
using System;
using System.Collections.ObjectModel;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Common;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
  public class Integer32StatisticsValueViewModel : ToolParameterViewModel
  {
		private Int32StatisticsValue _statisticsValue;

		public Integer32StatisticsValueViewModel(DataValue parameter)
      : base(parameter)
    {
			// Any other DataValue type casts to null here and the constructor throws.
			_statisticsValue = parameter as Int32StatisticsValue;
			if (_statisticsValue == null)
        throw new InvalidOperationException("Integer32StatisticsValueViewModel expected Int32StatisticsValue in contructor");

      //Subscribe to the events of the data packet
      Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
    }


    /// <summary>
    /// Event Handler to process event from Data Packet to update the View Model properties
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Parameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
			NotifyPropertyChanged(() => ParameterValue);
    }

		public Int32StatisticsValue ParameterValue
    {
			get { return _statisticsValue; }
    }

    public ObservableCollection<StatisticsEntryViewModel> ActualValue
    {
      get
      {
        // A fresh collection is built on every read, so each binding read gets new wrappers over
        // the current entries rather than a live collection.
        var stats = new ObservableCollection<StatisticsEntryViewModel>();
				foreach (var v in _statisticsValue.ActualValue)
        {
          stats.Add(new StatisticsEntryViewModel(v));
        }
        return stats;
      }
    }
  }
}
