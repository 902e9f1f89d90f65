/*
 * Read-only wrapper that exposes a StatisticsEntry and its active, history-minimum and
 * history-maximum flags for binding.
 */
using System;
using BelveTor.Model.Common;

namespace BelveTor.ViewModel.Parameters
{
  public class StatisticsEntryViewModel
  {
    private StatisticsEntry _statisticValue;

    public StatisticsEntryViewModel(StatisticsEntry parameter)
    {
			_statisticValue = parameter;
			// A null entry is rejected here, and the field is set nowhere else, so the getters
			// never dereference null.
			if (_statisticValue == null)
        throw new InvalidOperationException("StatisticsEntryViewModel expected StatisticsEntry in contructor");
    }

		public StatisticsEntry ParameterValue
    {
			get { return _statisticValue; }
    }
    public bool IsActive
    {
      get { return _statisticValue.IsActive; }
    }
    public bool IsHistoryMinimum
    {
      get { return _statisticValue.IsHistoryMinimum; }
    }
    public bool IsHistoryMaximum
    {
      get { return _statisticValue.IsHistoryMaximum; }
    }

  }
}
