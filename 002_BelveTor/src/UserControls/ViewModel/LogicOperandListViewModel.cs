/*
 * Builds the checkbox list of operands for a logic tool: one entry per upstream tool, each
 * carrying its own pass/fail flag and nested entries for that tool's test conditions, all
 * pre-ticked from the operand list's actual value. When any tool or condition entry changes its
 * Included flag, the whole pending operand list is rebuilt from every ticked entry and pushed to
 * the server in one go. When the operand list's ActualValue changes, the entries themselves are
 * rebuilt. Condition entries report changes only to their owning tool entry, which relays them
 * upward under the property name "ConditionItem_PropertyChanged" that this class listens for.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    public class LogicOperandListViewModel : LayoutDataViewModel
    {
        #region Private File
       
        //Gets the GenericReferenceList ActualValue where we get the output VCIs assigned
        private readonly GenericReferenceListValue _OperandList;
        /// <summary>
        /// Supplies the upstream tool list that SetupInputs turns into entries.
        /// </summary>
        private readonly ToolViewModel _ToolVM;        
        

        #endregion Private File

        #region Public Properties

        public ObservableCollection<LogicOperandToolVM> Items
        {
            get { return _Items; }
        }
        /// <summary>
        /// Cleared and refilled by SetupInputs on construction and whenever the operand list's
        /// ActualValue changes.
        /// </summary>
        private readonly ObservableCollection<LogicOperandToolVM> _Items = new ObservableCollection<LogicOperandToolVM>();

        #endregion Public Properties

        #region Constructor

        public LogicOperandListViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            _ToolVM = toolVm;
            // A null DataValue casts to null and takes the early return below, so no entries are
            // built and no handler is attached; Dispose checks for the same null.
            _OperandList = (GenericReferenceListValue)layoutDataAggregate["OperandList"].DataValue;
            if (_OperandList == null)
            {
                // There is no operand for this logic statement.
                return;
            }
            // Builds the initial entries from the current actual value; afterwards the handler
            // below rebuilds them on each ActualValue change.
            SetupInputs();
            _OperandList.PropertyChanged += _OperandList_PropertyChanged;
        }
        #endregion Constructor

        #region Event Handlers
        /// <summary>
        /// Only ActualValue changes rebuild the entries; PendingValue changes made by
        /// Item_PropertyChanged do not.
        /// </summary>
        private void _OperandList_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                SetupInputs();
            }
        }

        private void Item_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            
            // Matches a tool entry's own Included change and the relayed name raised by
            // LogicOperandToolVM when one of its conditions changes Included.
            if (e.PropertyName == "ConditionItem_PropertyChanged" || e.PropertyName == nameof(LogicOperandToolVM.Included))
            {
                // The pending list is rebuilt from scratch rather than patched, so it always
                // mirrors every entry's current state. Order is per tool: its pass/fail node
                // first, then its ticked conditions in ConditionItems order.
                _OperandList.PendingValue.Clear();
                foreach (LogicOperandToolVM item in _Items)
                {
                    UInt16 toolID = item.Tool.InstanceLifeTimeID;
                    ObjectType objectType = (ObjectType) 5;
                    if (item.Included == true)
                    {
                       int operandID = item.Tool.PassFailValue.DictionaryObject.NumericID;

                        GenericReferenceListVciNode node = new GenericReferenceListVciNode(11, toolID, operandID, (int) objectType, 0, 0, 0);
                        _OperandList.PendingValue.Add(node);

                    }
                    // Conditions are added whether or not their tool is ticked, each node carrying
                    // the same tool ID; e.g. tool 7 unticked with one of two conditions ticked
                    // yields a single node with tool ID 7.
                    foreach (LogicOperandToolConditionVM conditionItem in item.ConditionItems)
                    {
                        if (conditionItem.Included == true)
                        {
                            int operandID = conditionItem.PassDataValue.DictionaryObject.NumericID;

                            GenericReferenceListVciNode node = new GenericReferenceListVciNode(11, toolID, operandID, (int)objectType, 0, 0, 0);
                            _OperandList.PendingValue.Add(node);
                        }
                    }
                }

                // Pushed once after the loop, so the server receives the complete list rather than
                // one update per node.
                _OperandList.PushValueToServer();
            }
            
        }
        #endregion Event Handlers

        #region private methods
        /// <summary>
        /// Entries follow the order of the upstream tool list, and each is subscribed so tick
        /// changes reach Item_PropertyChanged.
        /// </summary>
        private void SetupInputs()
        {
            Items.Clear();
            foreach (BelveTor.Model.Inspections.Tool vci in _ToolVM.Tool.UpstreamToolList)
            {
                LogicOperandToolVM refToolVM = new LogicOperandToolVM(vci, _OperandList);
                refToolVM.IsLocked = _OperandList.IsLocked;
                refToolVM.PropertyChanged += Item_PropertyChanged;
                _Items.Add(refToolVM);                    
            }
        }

        #endregion private methods

        #region ViewModels

        /// <summary>
        /// One row per upstream tool, holding its own Included flag and its condition entries.
        /// </summary>
        public class LogicOperandToolVM : INotifyPropertyChanged
        {
            private Boolean _Included;
            private readonly ObservableCollection<LogicOperandToolConditionVM> _ConditionItems = new ObservableCollection<LogicOperandToolConditionVM>();

            public LogicOperandToolVM(BelveTor.Model.Inspections.Tool tool, GenericReferenceListValue operandList)
            {
               Tool = tool;
               IsLocked = operandList.IsLocked;
               
                // Included starts true only when some node in the actual value has this tool's
                // lifetime ID and its pass/fail numeric ID; otherwise it stays false.
                foreach (GenericReferenceListVciNode node in operandList.ActualValue)
                {
                    if (node.ToolId == tool.InstanceLifeTimeID && node.OperandNumericId == Tool.PassFailValue.NumericID )
                    {
                        _Included = true ;
                        break;
                    }
                }


                foreach (DataValue item in tool.Results)
                {
                    // A result becomes a condition when its text ID contains both ".Tests." and
                    // ".Pass"; the paired Enabled value is looked up by swapping ".Pass" for
                    // ".Enabled", e.g. "X.Tests.Y.Pass" becomes "X.Tests.Y.Enabled".
                    if (item.DictionaryObject.TextID.Contains(".Tests.") && item.DictionaryObject.TextID.Contains(".Pass"))
                    {
                        BooleanValue dataValueConditionPass = item as BooleanValue;
                        String enabledTextKey = dataValueConditionPass.DictionaryObject.TextID.Replace(".Pass", ".Enabled");
                        BooleanValue dataValueConditionEnabled = tool.GetDataValue(enabledTextKey) as BooleanValue;
                        // Throws when the Enabled counterpart is not found or is not a
                        // BooleanValue, so each matching Pass result needs a boolean Enabled
                        // partner.
                        if (dataValueConditionPass == null || dataValueConditionEnabled == null)
                        {
                            throw new Exception("LogicOperandConditionVM - wrong parametrs");
                        }
                        LogicOperandToolConditionVM conditionItem = new LogicOperandToolConditionVM(dataValueConditionPass, dataValueConditionEnabled, tool, operandList);
                        ConditionItems.Add(conditionItem);
                        conditionItem.PropertyChanged += ConditionItem_PropertyChanged;
                        // A change to the Enabled value's PendingValue tells the view to re-query
                        // ConditionItemsToDisplay.
                        dataValueConditionEnabled.PropertyChanged += DataValueConditionEnabled_PropertyChanged;
                    }
                }
            }

            private void DataValueConditionEnabled_PropertyChanged(Object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "PendingValue")
                    NotifyPropertyChanged(nameof(ConditionItemsToDisplay));
            }

            public ObservableCollection<LogicOperandToolConditionVM> ConditionItems
            {
                get { return _ConditionItems; }
            }

            /// <summary>
            /// Returns a new filtered list on each read, so the view sees the current IsVisible
            /// state after each change notification.
            /// </summary>
            public List<LogicOperandToolConditionVM> ConditionItemsToDisplay
            {
                get
                {
                    return ConditionItems.Where(conditionItem => conditionItem.IsVisible).ToList();
                }
            }

            public Boolean Included
            {
                get { return _Included; }
                set
                {
                    _Included = value;
                    NotifyPropertyChanged();
                }
            }

            public Boolean IsLocked { get; set; }
            public BelveTor.Model.Inspections.Tool Tool { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void NotifyPropertyChanged([CallerMemberName]String property = null)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }

            /// <summary>
            /// Relays a condition's Included change as "ConditionItem_PropertyChanged" for the
            /// outer Item_PropertyChanged, and refreshes the displayed conditions because IsVisible
            /// depends on Included.
            /// </summary>
            private void ConditionItem_PropertyChanged(Object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Included")
                {
                    // Tell the parents that a nested child's Included has changed.
                    NotifyPropertyChanged(nameof(ConditionItem_PropertyChanged));
                    NotifyPropertyChanged(nameof(ConditionItemsToDisplay));
                }
            }
        }

        /// <summary>
        /// One test condition of an upstream tool, pairing its Pass value with its Enabled value.
        /// </summary>
        public class LogicOperandToolConditionVM : INotifyPropertyChanged
        {
            private Boolean _Included;
            public LogicOperandToolConditionVM(BooleanValue dataValueConditionPass, BooleanValue dataValueConditionEnabled, BelveTor.Model.Inspections.Tool tool, GenericReferenceListValue operandList)
            {
                PassDataValue = dataValueConditionPass;
                EnabledDataValue = dataValueConditionEnabled;
                IsLocked = operandList.IsLocked;
                // The display text key is built from the Pass text ID, e.g. "A.Tests.B.Pass"
                // becomes "VCI_A_TESTS_B_PASS" and is parsed case-insensitively as a TextKey; if
                // no such key exists, Text stays null.
                String text = PassDataValue.DictionaryObject.TextID.ToUpperInvariant();
                text = "VCI_" + text.Replace(".", "_");
                TextKey textKeyName;
                if (Enum.TryParse(text, true, out textKeyName))
                {
                    Text = LanguageConverter.ConvertTextKey(textKeyName);
                }
                // Included becomes true on the first node matching this tool's lifetime ID and the
                // Pass value's numeric ID; the return only ends the constructor, since this is its
                // last step.
                foreach (GenericReferenceListVciNode node in operandList.ActualValue)
                {
                    if (node.ToolId == tool.InstanceLifeTimeID && node.OperandNumericId == PassDataValue.NumericID)
                    {
                        _Included = true;
                        return;
                    }
                }
            }

            /// <summary>
            /// Only display the Condition when it is enabled or if it is selected. This ensures that those
            /// conditions that are not enabled and were not previously selected are not displayed.
            /// This allows a condition to be disabled at some point. If a disabled condition were to drive
            /// an output it should be removed.
            /// </summary>
            public Boolean IsVisible
            {
                get { return EnabledDataValue.ActualValue || Included; }
            }

            public Boolean Included
            {
                get { return _Included; }
                set
                {
                    _Included = value;
                    NotifyPropertyChanged();
                }
            }

            public String Text { get; set; }
            public Boolean IsLocked { get; set; }
            public BooleanValue PassDataValue { get; private set; }
            public BooleanValue EnabledDataValue { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void NotifyPropertyChanged([CallerMemberName]String property = null)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
                }
            }
        }
        #endregion  ViewModels
        #region Overridden Methods

        /// <summary>
        /// Detaches only the ActualValue handler; the null check covers the constructor's early
        /// return, where none was attached.
        /// </summary>
        public override void Dispose()
        {
            if (_OperandList != null)
            {
                _OperandList.PropertyChanged -= _OperandList_PropertyChanged;
            }
           
        }
        #endregion Overridden Methods

        #region Private Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Fields
    }
}
