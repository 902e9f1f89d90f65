/*
 * Adapts an operand-list data value for binding: reads expose its pending items and possible
 * entries, and writes store a new pending list and push it to the server, while model change
 * events are relayed so views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.Values;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel
{
    public class MathOperandListValueViewModel : ToolParameterViewModel
    {
        private OperandListValue _Value;

        public MathOperandListValueViewModel(BelveTor.Model.Values.DataValue parameter)
            : base(parameter)
        {
            // A null parameter or any other value type leaves the field null and fails
            // construction below.
            _Value = parameter as OperandListValue;
            if (_Value == null)
            {
                throw new ArgumentException(nameof(parameter));
            }

            // Routes model changes to the handler below, which maps PendingValue and
            // PossibleEntries to the matching view-model property names.
            _Value.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Value_PropertyChanged(s,e));
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_Value.PendingValue):
                    NotifyPropertyChanged(() => ParameterValue);
                    break;
                case nameof(_Value.PossibleEntries):
                    NotifyPropertyChanged(() => PossibleValues);
                    break;
            }
        }

        public IEnumerable<OperandListItem> ParameterValue
        {
            get
            {
                return _Value.PendingValue;
            }
            set
            {
                // A locked parameter ignores the write: nothing is stored or pushed.
                if (!this.Parameter.IsLocked)
                {
                    // Only the same reference is skipped; a new sequence with equal items is still
                    // stored and pushed.
                    if (value == _Value.PendingValue)
                        return;

                    var andQuestionOperand = value.ToArray();
                    _Value.PendingValue = value;
                    PushValueToServer(nameof(ParameterValue));
                }
            }
        }

        public IEnumerable<OperandListItem> PossibleValues
        {
            get
            {
                return _Value.PossibleEntries;
            }
        }
    }
}
