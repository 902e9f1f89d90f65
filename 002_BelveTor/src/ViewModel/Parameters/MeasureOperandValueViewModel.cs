/*
 * Edits a measure operand parameter: the selected operand object, its element index and the list
 * of operands to pick from. Edits replace the pending value and are pushed to the server unless
 * the parameter is locked. Changes on the underlying value are mapped by property name to the
 * matching view properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
  public class MeasureOperandValueViewModel : ToolParameterViewModel
  {
    private MeasureOperandValue _measureOperandValue;
    private string _customSummaryValue;

    public MeasureOperandValueViewModel(DataValue parameter)
      : base(parameter)
    {
			_measureOperandValue = parameter as MeasureOperandValue;
			if (_measureOperandValue == null)
        throw new InvalidOperationException("MeasureOperandValueViewModel expected MeasureOperandValue in contructor");

			// Subscribes to the value itself, so the handler can tell PendingValue changes from
			// PossibleEntries changes; other property names are ignored.
			_measureOperandValue.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Value_PropertyChanged(s, e));
    }

    public MeasureOperandValueViewModel(LayoutData layoutData) : this(layoutData.DataValue)
    {
      this.LanguageOverride = layoutData.LayoutItem;
    }

    /// <summary>
    /// Event Handler to process event from Data Packet to update the View Model properties
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "PendingValue":
          NotifyPropertyChanged(() => ParameterValue);
          break;
        case "PossibleEntries":
          NotifyPropertyChanged(() => PossibleValues);
          break;
      }
    }

		public MeasureOperandObject ParameterValue
    {
			get { return _measureOperandValue.PendingValue; }
      set
      {
        if (Parameter.IsLocked)
          return;

				if (value == _measureOperandValue.PendingValue)
					return;

				_measureOperandValue.PendingValue = value;
        PushValueToServer("ParameterValue");
      }
    }

    public int ElementIndex
    {
      get { return _measureOperandValue.PendingValue.ElementIndex; }
      set
      {
        if (Parameter.IsLocked)
          return;

        // Element indexes start at 1; zero or negative values are dropped silently.
        if (value < 1)
          return;

        if (value == _measureOperandValue.PendingValue.ElementIndex)
          return;

        // The pending object is replaced, not changed in place, and the operand and tool ids are
        // copied: setting 3 over index 2 pushes a new object with index 3.
        _measureOperandValue.PendingValue = new MeasureOperandObject {
          ElementIndex = value,
          OperandNumericId = _measureOperandValue.PendingValue.OperandNumericId,
          ToolId = _measureOperandValue.PendingValue.ToolId,
        };
        PushValueToServer("ParameterValue");
      }
    }

    public IEnumerable<MeasureOperandObject> PossibleValues
    {
      get { return _measureOperandValue.PossibleEntries; }
    }

    public IEnumerable<MeasureOperandObject> FilteredPossibleValues
    {
      get
      {
        // Copies the entries so the removals below leave the source untouched; the cast throws
        // InvalidCastException unless PossibleEntries is a List at runtime.
        var enumerations = new List<MeasureOperandObject>((List<MeasureOperandObject>)_measureOperandValue.PossibleEntries);

        // Only the first entry whose TextID contains "NearMatches" is removed; when none matches,
        // Remove is passed null.
        enumerations.Remove(
          _measureOperandValue.PossibleEntries
            .Where(t => t.TextID.Contains("NearMatches"))
            .FirstOrDefault());

        enumerations.RemoveAll(l => l.TextID.Contains("MeasuredLocations"));

        return enumerations;
      }
    }

    public EnumerationValueViewModel OperationType
    {
      get { return null; }
    }

    public override string Summary
    {
      // A non-null custom summary takes precedence over the operand's TextID.
      get { return CustomSummaryValue ?? _measureOperandValue.PendingValue.TextID; }
    }

    public string CustomSummaryValue
    {
      get { return _customSummaryValue; }
      set
      {
        if (_customSummaryValue != value)
        {
          _customSummaryValue = value;
          // Summary is derived from this value, so its change is raised instead.
          NotifyPropertyChanged("Summary");
        }
      }
    }
  }
}
