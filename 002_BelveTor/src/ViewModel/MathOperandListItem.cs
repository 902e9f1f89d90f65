using System.ComponentModel;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// A leaf of the math tool's operand tree that stands for one operand. It is ticked while the
    /// chosen operands hold an entry that matches it, and ticking or unticking it adds or removes
    /// that entry.
    /// </summary>
    public class MathOperandListItem : MathOperandListNode, IMathOperandSelectable
    {
        private readonly OperandListItem _Item;

        public MathOperandListItem(SensorContext sensorContext, MathOperandListNode parent, string id, OperandListItem item, MathOperandListValueViewModel listValueViewModel)
            : base(sensorContext, parent, id, listValueViewModel)
        {
            // A copy, because the caller may change the item after this (the aggregate item gives
            // every member the same instance).
            _Item = new OperandListItem(item.OperandNumericId, item.OptionalIndex, item.OptionalRegex, item.OptionalMember, item.ToolId);
        }

        public virtual OperandListItem Item()
        {
            return _Item;
        }

        /// <summary>
        /// Whether a chosen entry is this operand.
        /// </summary>
        protected virtual bool Matches(OperandListItem entry)
        {
            return entry.NodeMatch(Item());
        }

        public bool IsSelected
        {
            get { return ListValueViewModel.ParameterValue.Any(Matches); }
            set
            {
                if (value == IsSelected)
                    return;

                // Edits a copy and assigns the whole list back, so ParameterValue changes in one
                // step.
                var current = ListValueViewModel.ParameterValue.ToList();
                if (value)
                    current.Add(Item());
                else
                    current.RemoveAll(Matches);
                ListValueViewModel.ParameterValue = current;

                // Raised here too, so a locked list, which ignores the change, sets the box back.
                NotifyPropertyChanged(() => IsSelected);
            }
        }

        protected override void ListValueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
                NotifyPropertyChanged(() => IsSelected);

            base.ListValueViewModel_PropertyChanged(sender, e);
        }
    }

    /// <summary>
    /// An operand that is one plain result, named by that result.
    /// </summary>
    public class MathOperandListValueItem : MathOperandListItem, ILanguageResource
    {
        private readonly DataValue _DataValue;

        public MathOperandListValueItem(SensorContext sensorContext, MathOperandListNode parent, string id, OperandListItem item, DataValue dataValue, MathOperandListValueViewModel listValueViewModel)
            : base(sensorContext, parent, id, item, listValueViewModel)
        {
            _DataValue = dataValue;
        }

        public DataValue DataValue { get { return _DataValue; } }

        public string TextKeyName { get { return _DataValue.TextKeyName; } }
        public string TextFallbackValue { get { return _DataValue.TextFallbackValue; } }
    }

    /// <summary>
    /// An operand that picks results by a name pattern. Its children offer "all" and a pattern of
    /// the user's own. The pattern the sensor offers with the operand stands for "all"; while the
    /// operand is chosen, the chosen entry carries the pattern in use.
    /// </summary>
    public class MathOperandListRegexItem : MathOperandListValueItem, IMathOperandListRegex
    {
        private string _ItemRegex;

        public MathOperandListRegexItem(SensorContext sensorContext, MathOperandListNode parent, string id, OperandListItem item, DataValue dataValue, MathOperandListValueViewModel listValueViewModel)
            : base(sensorContext, parent, id, item, dataValue, listValueViewModel)
        {
            ReadItemRegex();

            // The children read ItemRegex when they are made, so it is set first.
            _children.Add(new MathOperandListItemAll(this));
            _children.Add(new MathOperandListItemRegex(this));
        }

        /// <summary>
        /// Null for "all". Setting it while the operand is chosen replaces the chosen entry, in
        /// place, by one with the new pattern.
        /// </summary>
        public string ItemRegex
        {
            get { return _ItemRegex; }
            set
            {
                if (value == _ItemRegex)
                    return;

                _ItemRegex = value;
                if (IsSelected)
                {
                    var current = ListValueViewModel.ParameterValue.ToList();
                    current[current.FindIndex(Matches)] = Item();
                    ListValueViewModel.ParameterValue = current;
                }
                NotifyPropertyChanged(() => ItemRegex);
            }
        }

        public override OperandListItem Item()
        {
            var item = base.Item();
            return new OperandListItem(item.OperandNumericId, item.OptionalIndex, _ItemRegex ?? item.OptionalRegex, item.OptionalMember, item.ToolId);
        }

        /// <summary>
        /// A chosen entry is this operand whatever its pattern.
        /// </summary>
        protected override bool Matches(OperandListItem entry)
        {
            var item = base.Item();
            return entry.NodeMatch(new OperandListItem(item.OperandNumericId, item.OptionalIndex, entry.OptionalRegex, item.OptionalMember, item.ToolId));
        }

        protected override void ListValueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.ListValueViewModel_PropertyChanged(sender, e);

            if (e.PropertyName == "ParameterValue")
            {
                ReadItemRegex();
                NotifyPropertyChanged(() => ItemRegex);
            }
        }

        /// <summary>
        /// Takes the pattern from the chosen entry, if the operand is chosen; otherwise the
        /// pattern last set is kept for when it is.
        /// </summary>
        private void ReadItemRegex()
        {
            var chosen = ListValueViewModel.ParameterValue.FirstOrDefault(Matches);
            if (chosen != null)
                _ItemRegex = chosen.OptionalRegex == base.Item().OptionalRegex ? null : chosen.OptionalRegex;
        }
    }

    /// <summary>
    /// One member of an aggregate operand (a number in each of its records), named by the
    /// member's name under the aggregate's.
    /// </summary>
    public class MathOperandListAggregateChildItem : MathOperandListItem, ILanguageResource
    {
        public MathOperandListAggregateChildItem(SensorContext sensorContext, MathOperandListNode parent, string id, OperandListItem item, MathOperandListValueViewModel listValueViewModel)
            : base(sensorContext, parent, id, item, listValueViewModel)
        {
        }

        /// <summary>
        /// For example, the member "Area" of "Sensor_Inspection_Tools_Blob_Results_Blobs" gives
        /// "Sensor_Inspection_Tools_Blob_Results_Blobs_AREA".
        /// </summary>
        public string TextKeyName { get { return ((ILanguageResource)Parent).TextKeyName + "_" + ID.ToUpperInvariant(); } }
        public string TextFallbackValue { get { return ID; } }
    }
}
