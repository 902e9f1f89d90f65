/*
 * Builds the view models behind a selectable tree of math operands. The root view model wraps the
 * layout's operand list value and an operation-type enumeration, and builds a node tree from the
 * list's possible entries the first time it is read. Group and aggregate nodes derive a tri-state
 * check box from their descendants' selection and toggle it by replacing the whole operand list
 * held by the shared list value view model. The "all" and regex item nodes read and write their
 * parent's ItemRegex, where null means every item and a string means a pattern. Aggregate items
 * get one child per data member the math tool supports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LayoutDataAggregate = BelveTor.Model.Layouts.LayoutDataAggregate;
using BelveTor.Model;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Common;
using BelveTor.Common.WeakEvents;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ViewModel
{
    public class MathOperandListViewModel : LayoutDataViewModel, ILanguageResource
    {
        private readonly OperandListValue _OperandList;
        private readonly MathOperandListValueViewModel _ListValueViewModel;
        private readonly EnumerationValueViewModel _operationTypeVM;
        private MathOperandListNode _RootNode;

        public MathOperandListViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            // Both casts assume the aggregate's "OperandList" entry holds an OperandListValue and
            // its "OperationType" entry is a LayoutData; any other type throws
            // InvalidCastException here.
            _OperandList = (OperandListValue)((BelveTor.Model.Layouts.LayoutData)layoutDataAggregate["OperandList"]).DataValue;
            _ListValueViewModel = new MathOperandListValueViewModel(_OperandList);
            _operationTypeVM = new EnumerationValueViewModel((BelveTor.Model.Layouts.LayoutData)layoutDataAggregate["OperationType"]);

            // The handler reaches this view model through the target argument t rather than by
            // capturing this, so the lambda itself holds no reference to it.
            _operationTypeVM.PropertyChangedWeakSubscribe(this, (t, s, e) => t.operationType_PropertyChanged(s, e));
            // Runs once here so IsVisible matches the initial operation type before any change
            // arrives.
            SetVisibility();
        }

        private void operationType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParameterValue")
            {
                SetVisibility();
            }
        }

        private void SetVisibility()
        {
            // Visible only for the "Array" operation, compared ignoring case: a TextID of "array"
            // gives true, and any other ID gives false.
            this.IsVisible = new string[] { "Array" }.Contains(_operationTypeVM.ParameterValue.TextID, StringComparer.OrdinalIgnoreCase);
        }

        public string TextKeyName { get { return LayoutData.LayoutItem.TextKeyName; } }
        public string TextFallbackValue { get { return LayoutData.LayoutItem.TextFallbackValue; } }
 
        public MathOperandListValueViewModel ValueViewModel { get { return _ListValueViewModel; } }
        public MathOperandListNode RootNode
        {
            get
            {
                // Built on first read and cached, so later changes to PossibleEntries do not
                // rebuild the tree.
                if (_RootNode == null)
                {
                    _RootNode = MathOperandListNode.CreateTree(ToolVM.SensorContext, _ListValueViewModel, _OperandList.PossibleEntries);

                    // Collapses single-child chains: if the root has one child, and that child has
                    // three children, the child becomes the returned root. The loop stops at a
                    // node with no children or with two or more.
                    while (_RootNode.Children.Count == 1)
                        _RootNode = _RootNode.Children[0];
                }
                return _RootNode;
            }
        }
    }

    public class MathOperandListGroup : MathOperandListNode, ILanguageResource
    {
        private readonly string _PartialPath;
        public MathOperandListGroup(SensorContext sensorContext, MathOperandListNode parent, string id, string partialPath, MathOperandListValueViewModel listValueViewModel)
            : base(sensorContext, parent, id, listValueViewModel)
        {
            _PartialPath = partialPath;
        }

        /// <summary>
        /// Reraises CheckBoxIsChecked on every list change, whatever the property name, before the
        /// base handling runs.
        /// </summary>
        protected override void ListValueViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(() => CheckBoxIsChecked);
            base.ListValueViewModel_PropertyChanged(sender, e);
        }

        public DelegateCommand ClickCommand
        {
            get
            {
                return new DelegateCommand(o => 
                {
                    IsExpanded = !IsExpanded; 
                });
            }
        }
        public DelegateCommand ToggleCheckBoxCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    var oldState = CheckBoxIsChecked;

                    // Gathers the items of every selectable descendant at any depth, not only the
                    // direct children.
                    var childValues = ChildrenRecursive.OfType<IMathOperandSelectable>().Select(c => c.Item()).ToArray();
                     
                    // Works on a copy and assigns it back at the end, so the list is replaced in
                    // one assignment rather than changed in place.
                    var current = ListValueViewModel.ParameterValue.ToList();

                    // Only a fully checked box removes entries. Unchecked (false) and mixed (null)
                    // both add the missing entries, so clicking a partly checked box selects
                    // everything.
                    if (oldState == true)
                    {
                        //remove Entries
                        current.RemoveAll(
                            curr => childValues.Any(
                                ch => ch.NodeMatch(curr)));
                    }
                    else
                    {
                        //add Entries
                        var newEntries = childValues.Where(
                            ch => !current.Any(
                                curr => curr.NodeMatch(ch)));

                        // NodeMatch keeps entries from being added twice: with current {A} and
                        // children {A, B}, only B is added.
                        current.AddRange(newEntries);
                    }
                    ListValueViewModel.ParameterValue = current;
                });
            }
        }

        public bool? CheckBoxIsChecked
        {
            get
            {
                // Returns false when no selectable descendant is selected, which includes having
                // none at all. Returns true when all are selected, and null (indeterminate)
                // otherwise.
                if (!ChildrenRecursive.OfType<IMathOperandSelectable>().Any(c => c.IsSelected))
                    return false;

                return ChildrenRecursive.OfType<IMathOperandSelectable>().All(c => c.IsSelected) ? true : (bool?)null;
            }
        }
        /// <summary>
        /// For example, a partial path of "Tools.Blob" gives "VCI_TOOLS_BLOB", and a null path
        /// gives "VCI_".
        /// </summary>
        public string TextKeyName { get { return "VCI_" + (_PartialPath ?? "").Replace(".", "_").ToUpperInvariant(); } }
        public string TextFallbackValue { get { return this.ID; } }
    }

    public class MathOperandListItemAll : MathOperandListNode
    {
        IMathOperandListRegex _ParentRegex;
        public MathOperandListItemAll(MathOperandListNode parent)
            : base(parent.SensorContext, parent, parent.ID, parent.ListValueViewModel)
        {
            // The parent must implement IMathOperandListRegex, or this cast throws. This node also
            // reuses the parent's ID and list view model.
            _ParentRegex = (IMathOperandListRegex)parent;

            parent.PropertyChanged += parent_PropertyChanged;
        }

        void parent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemRegex")
                NotifyPropertyChanged(() => this.RadioIsChecked);
        }

        public bool RadioIsChecked
        {
            // Selected exactly when the parent has no pattern. Setting false does nothing; this
            // radio is cleared when the regex radio sets a non-null pattern.
            get { return _ParentRegex.ItemRegex == null; }
            set
            {
                if (value != RadioIsChecked)
                {
                    if (value) _ParentRegex.ItemRegex = null;
                }
            }
        }
    }

    public class MathOperandListItemRegex : MathOperandListNode
    {
        IMathOperandListRegex _ParentRegex;
        public MathOperandListItemRegex(MathOperandListNode parent)
            : base(parent.SensorContext, parent, parent.ID, parent.ListValueViewModel)
        {
            parent.PropertyChanged += parent_PropertyChanged;
            _ParentRegex = (IMathOperandListRegex)parent;
            _Regex = _ParentRegex.ItemRegex ?? "";
        }

        void parent_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // While the parent is selected and has a pattern, the text box follows the parent's
            // pattern on every parent change.
            if (_ParentRegex.IsSelected && _ParentRegex.ItemRegex != null)
            {
                Regex = _ParentRegex.ItemRegex;
            }

            if (e.PropertyName == "ItemRegex")
                NotifyPropertyChanged(() => this.RadioIsChecked);
        }

        private string _Regex = "";
        public string Regex
        {
            // A single space is shown as an empty text box.
            get { if (_Regex == " ") return ""; else return _Regex; }
            set
            {
                // Only the active regex radio pushes text to the parent. A null text becomes "" so
                // the parent stays in pattern mode, because any non-null ItemRegex means
                // "pattern".
                if (Set(() => Regex, ref _Regex, value))
                {
                    if (RadioIsChecked)
                        _ParentRegex.ItemRegex = Regex ?? "";
                }
            }
        }

        public bool RadioIsChecked
        {
            get { return _ParentRegex.ItemRegex != null; }
            set
            {
                if (value != RadioIsChecked)
                {
                    if (value) 
                    {
                        // Blank text is seeded with "1" so the parent gets a non-empty pattern.
                        // The field is written directly and Regex notified by hand, and the push
                        // to the parent follows just below.
                        if(string.IsNullOrWhiteSpace(Regex))
                        {
                            _Regex = "1";
                            NotifyPropertyChanged("Regex");
                        }

                        _ParentRegex.ItemRegex = Regex ?? "";
                        NotifyPropertyChanged(() => this.RadioIsChecked);
                    }
                }
            }
        }
    }

    public class MathOperandListAggregateItem : MathOperandListNode, ILanguageResource
    {
        private readonly int _ItemOptionalIndex;
        private readonly int _ItemNumericId;
        private string _ItemRegex;
        private readonly ushort _ItemToolId;

        private readonly AggregateDataValue _DataValue;

        public MathOperandListAggregateItem(SensorContext sensorContext, MathOperandListNode parent, string id, OperandListItem item, MathOperandListValueViewModel listValueViewModel)
            : base(sensorContext, parent, id, listValueViewModel)
        {
            _ItemOptionalIndex = item.OptionalIndex;
            _ItemNumericId = item.OperandNumericId;
            _ItemRegex = item.OptionalRegex;
            _ItemToolId = item.ToolId;

            // Without a sensor, no data value is looked up and no children are created. DataValue
            // then stays null and the text properties fall back to "" and the ID.
            if (sensorContext.InspectionNotifier.Sensor == null)
                return;

            _DataValue = (AggregateDataValue)item.FindValue(sensorContext.InspectionNotifier.Sensor.Inspection);

            // One item with index 0 is created here and reused for every member; only
            // OptionalMember changes on each pass.
            var offsetItem = new OperandListItem(item.OperandNumericId, 0, item.OptionalRegex, item.OptionalMember, item.ToolId);

            foreach (var dataMemberId in _DataValue.DictionaryObject.TypeDefs.Keys)
            {
                var dataMemberName = _DataValue.DictionaryObject.TypeDefs.SecondaryKey(dataMemberId);

                // Members the math tool does not support get no child node.
                if (!_DataValue.MemberSupportedByMathTool(dataMemberId))
                    continue;

                offsetItem.OptionalMember = dataMemberId;

                _children.Add(new MathOperandListAggregateChildItem(sensorContext, this, dataMemberName, offsetItem, listValueViewModel));
            }
        }

        public AggregateDataValue DataValue { get { return _DataValue; } }

        public string DataValueString { get { if(_DataValue!=null)return _DataValue.ToString(); return ""; } }

        protected override void ListValueViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.ListValueViewModel_PropertyChanged(sender, e);

            if (e.PropertyName == "ParameterValue")
            {
                NotifyPropertyChanged(() => CheckBoxIsChecked);
            }
        }

        public DelegateCommand ClickCommand
        {
            get
            {
                return new DelegateCommand(o => 
                {
                    IsExpanded = !IsExpanded; 
                });
            }
        }
        public DelegateCommand ToggleCheckBoxCommand
        {
            get
            {
                return new DelegateCommand(o =>
                {
                    var oldState = CheckBoxIsChecked;

                    var childValues = ChildrenRecursive.OfType<MathOperandListAggregateChildItem>().Select(c => c.Item()).ToArray();

                    var current = ListValueViewModel.ParameterValue.ToList();

                    if (oldState == true)
                    {
                        //remove Entries
                        foreach (var item in current.Where(
                            curr => childValues.Any(
                                ch => ch.NodeMatch(curr))).ToArray())
                        {
                            current.Remove(item);
                        }
                    }
                    else
                    {
                        //add Entries
                        var newEntries = childValues.Where(
                            ch => !current.Any(
                                curr => curr.NodeMatch(ch))).ToArray();

                        current.AddRange(newEntries);
                    }
                    ListValueViewModel.ParameterValue = current;
                    // Raised here as well as from the list-change handler once ParameterValue is
                    // assigned.
                    NotifyPropertyChanged(() => CheckBoxIsChecked);
                });
            }
        }

        public bool? CheckBoxIsChecked
        {
            get
            {
                if (!ChildrenRecursive.OfType<MathOperandListAggregateChildItem>().Any(c => c.IsSelected))
                    return false;

                return ChildrenRecursive.OfType<MathOperandListAggregateChildItem>().All(c => c.IsSelected) ? true : (bool?)null;
            }
        }
        public string TextKeyName { get { if (_DataValue != null) return _DataValue.TextKeyName; return ""; } }
        public string TextFallbackValue { get { if (_DataValue != null) return _DataValue.TextFallbackValue; return this.ID; } }
    }
}
