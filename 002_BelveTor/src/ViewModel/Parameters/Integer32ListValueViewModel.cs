/*
 * Exposes an Integer32ListValue parameter as a bindable list of ints. Edits go to the pending
 * value and are pushed to the server, and any property change on the parameter is raised again as
 * a ParameterValue change.
 */
using System;
using System.Collections.Generic;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
  public class Integer32ListValueViewModel : ToolParameterViewModel
  {
    private Integer32ListValue _int32ListValue;

		public Integer32ListValueViewModel(DataValue parameter)
      : base(parameter)
    {
			// A parameter of any other type casts to null here and makes the constructor throw.
			_int32ListValue = parameter as Integer32ListValue;

			if (_int32ListValue == null)
        throw new InvalidOperationException("Integer32ListValueViewModel expected Integer32ListValue in constructor");

      //Subscribe to the events of the data packet
      Parameter.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Parameter_PropertyChanged(s, e));
    }
    public Integer32ListValueViewModel(LayoutData layoutData) : this(layoutData.DataValue)
    {
      // Layout-built instances differ from the plain constructor only in keeping the layout item
      // as the language override.
      this.LanguageOverride = layoutData.LayoutItem;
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

		public List<int> ParameterValue
    {
			get { return _int32ListValue.PendingValue; }
      set
      {
				// Reference comparison: the same list instance is not pushed again, even if its
				// contents were changed in place.
				if (value == _int32ListValue.PendingValue)
					return;

				_int32ListValue.PendingValue = value;
        PushValueToServer("ParameterValue");
      }
    }

    public override string Summary
    {
      get { return "Not Implemented"; }
    }

  }
}
