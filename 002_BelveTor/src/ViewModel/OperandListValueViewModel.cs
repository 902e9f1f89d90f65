namespace BelveTor.ViewModel
{
    using BelveTor.Common.WeakEvents;
    using BelveTor.Model;
    using BelveTor.Model.Values;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BelveTor.ViewModel.Parameters;

    /// <summary>
    /// Represents the UI model of a <see cref="OperandListValue"/>.
    /// </summary>
    public class OperandListValueViewModel : ToolParameterViewModel
    {
        private readonly OperandListValue _Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperandListValueViewModel"/> class.
        /// </summary>
        /// <param name="parameter">The underlying model parameter.</param>
        /// <exception cref="ArgumentException">parameter is null or Not a model of type <see cref="OperandListValue"/></exception>
        public OperandListValueViewModel(DataValue parameter)
            : base(parameter)
        {
            // A parameter of another type, or null, gives null here and stops construction.
            _Value = parameter as OperandListValue;
            if (_Value == null)
            {
                throw new System.ArgumentException("parameter");
            }

            // The weak subscription lets this view model be collected while the model lives on;
            // the handler gets the target as t instead of capturing this.
            _Value.PropertyChangedWeakSubscribe(
                this,
                (t, s, e) =>
                {
                    t.Value_PropertyChanged(s, e);
                });
        }

        /// <summary>
        /// Handles the PropertyChanged event of the current underlying data model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Model property names are mapped to the view model properties the UI binds to; other
            // model changes are not forwarded.
            switch (e.PropertyName)
            {
                case "PendingValue":
                    NotifyPropertyChanged(() => this.ParameterValue);
                    break;
                case "PossibleEntries":
                    NotifyPropertyChanged(() => this.PossibleValues);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the current value of this parameter.
        /// </summary>
        public IEnumerable<OperandListItem> ParameterValue
        {
            get
            {
                return this._Value.PendingValue;
            }

            set
            {
                // While the setting is locked, edits are dropped silently and nothing reaches the
                // model or the server.
                if (Parameter.IsLocked)
                {
                    return;
                }

                // Reference comparison only: an equal sequence in a new collection still counts as
                // a change and is pushed to the server.
                if (value == _Value.PendingValue)
                {
                    return;
                }

                //This WILL force the enumeration to complete - however, the consumption
                //of the items will almost certainly occur immediately, so this will likely
                //improve performance rather than hurt it.
                BelveTor.Model.Values.OperandListItem[] values = value.ToArray();

                _Value.PendingValue = value;

                // Runs after the model holds the new selection, so the push carries the value just
                // assigned.
                this.PushValueToServer("ParameterValue");
            }
        }

        /// <summary>
        /// Gets the parameter's possible values.
        /// </summary>
        public IEnumerable<OperandListItem> PossibleValues
        {
            // Read straight from the model, so the list the UI sees updates when the model raises
            // PossibleEntries.
            get
            {
                return this._Value.PossibleEntries;
            }
        }
    }
}
