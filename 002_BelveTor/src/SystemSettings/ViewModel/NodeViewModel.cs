/*
 * Builds a tree of view models for picking which sensor data value feeds an entry of an industrial
 * Ethernet map. CreateTree makes a data-less root with one child per data value that passes the
 * type and node filters, and each aggregate value gets one data-less child per member (subfield)
 * the protocols support. Every node receives the same MapEntryVM and the ResultValue given to
 * CreateTree. Selecting a node or changing an array index writes object id, index, subfield and
 * channel type into that result, builds a MapEntry and hands it to the map's UpdateEntry. A
 * non-null returned entry is copied back into the result and into the entry view model.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Services;
using BelveTor.Model.Dictionary;
using BelveTor.ViewModel;
using BelveTor.Model.Values;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model;
using static BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap;
using Microsoft.Windows.Controls;
using System.Linq.Expressions;

#endregion // Using Directives

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// Each node is also a read-only list of its direct children only; ChildrenRecursive is the way
    /// to walk a whole subtree.
    /// </summary>
    public class NodeViewModel : ViewModelBase, IReadOnlyList<NodeViewModel>, ILanguageResource
    {
        #region Constructors

        /// <summary>
        /// A null dataValue makes a data-less node (the root or an aggregate member), so the whole
        /// data-value block is skipped and the caller fills in object id, index and subfield
        /// afterwards.
        /// </summary>
        public NodeViewModel(MapEntryVM entry, ISensorController controller, NodeViewModel parent, DataValue dataValue, string id, ResultValue resultValue)
        {
            _Entry = entry;
            _sensorController = controller;
            _ValueNode = dataValue;
            _Parent = parent;
            _ID = id;
            _ResultValue = resultValue;
            if (dataValue != null)
            {
                // Both data nodes and their aggregate members are matched against the result by
                // this object id, so members never carry an id of their own.
                _ObjectId = (uint)_ValueNode.NumericID;
                if (_ValueNode.IsList)
                {
                    // Indexes are 1-based; the spinner and the ArrayIndex setter never go below 1.
                    // If the result already holds this object, say id 500 at index 3, the node
                    // opens at index 3 instead of 1.
                    _ArrayIndex = 1;
                    if (_ObjectId == _ResultValue.ObjectId)
                    {
                        _ArrayIndex = _ResultValue.ArrayIndex;
                    }
                }
                if (_ValueNode is AggregateDataValue)
                {
                    var valueNode = (_ValueNode as AggregateDataValue);
                    // The TypeDefs keys are the member subfield numbers; each one that a protocol
                    // supports becomes a child node, and unsupported members are left out of the
                    // tree.
                    var keys = valueNode.DictionaryObject.TypeDefs.Keys;
                    foreach (var key in keys)
                    {
                        var dataID = valueNode.DictionaryObject.TypeDefs.SecondaryKey(key);
                        if (valueNode.MemberSupportedByIndustrialProtocols(key))
                        {
                            // The member's ID comes from the TypeDefs secondary key, and this node
                            // is its parent, which makes it an aggregate child.
                            var newResult = new NodeViewModel(_Entry, controller, this, null, dataID, resultValue);
                            newResult._ObjectId = (uint)valueNode.NumericID;
                            // Members of the aggregate already held by the result reopen at the
                            // result's index; members of any other aggregate start at 1.
                            if (valueNode.NumericID == (int)_ResultValue.ObjectId)
                            {
                                newResult._ArrayIndex = _ResultValue.ArrayIndex;
                            }
                            else
                            {
                                newResult._ArrayIndex = 1;
                            }
                            newResult.Subfield = key;
                            _children.Add(newResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only two levels come from the data values: the root's children and, under aggregates,
        /// their members. With no sensor on the controller the root is returned empty.
        /// </summary>
        public static NodeViewModel CreateTree(MapEntryVM entry, ISensorController controller, IEnumerable<DataValue> values, ResultValue resultValue)
        {
            NodeViewModel root = new NodeViewModel(entry, controller, null, null, "root", resultValue);
            if (controller.Sensor == null) { return root; }
            foreach (var value in values)
            {
                // Both filters must pass: the object type must be on the allowed list and the node
                // must not be on the exclusion lists.
                if (UpstreamListIncludeDataValueType(value) && UpstreamListIncludeDataValueNode(value))
                {
                    var newResult = new NodeViewModel(entry, controller, root, value, value.TextID, resultValue);
                    root._children.Add(newResult);
                }
            }
            return root;
        }
        /// <summary>
        /// Copies the entry the map actually stored back into the result, which can differ from the
        /// one requested, then republishes the result on the entry view model.
        /// </summary>
        private void UpdateResultChanged(MapEntry entry)
        {
            _ResultValue.ObjectId = entry.ObjectID;
            _ResultValue.ArrayIndex = entry.ArrayIndex;
            _ResultValue.Subfield = entry.SubFieldType;
            _ResultValue.DataType = entry.DataType;
            _Entry.CurrentResultValue = _ResultValue;
        }
        /// <summary>
        /// Reacts to a new array index. Only the node whose object is currently held by the result
        /// rewrites the map entry; any other aggregate just hands the index down to its members.
        /// </summary>
        private void UpdateIndexChanged()
        {
            if (_ResultValue.ObjectId == _ObjectId)
            {
                if (_ValueNode.IsList)
                {
                    _ResultValue.ArrayIndex = _ArrayIndex;
                }
                // The channel type is worked out again because it can depend on the node kind: a
                // member uses its parent's type definition for its own subfield, an aggregate uses
                // the result's subfield, and a plain value uses its object type.
                ChannelDataType type = ChannelDataType.int16_t;
                if (_ValueNode == null)
                {
                    if (_Parent._ValueNode != null && _Parent._ValueNode is AggregateDataValue)
                    {
                        type = GetMemberChannelDataType(_Parent._ValueNode as AggregateDataValue, _Subfield);
                    }
                }
                else if (_ValueNode is AggregateDataValue)
                {
                    type = GetMemberChannelDataType(_ValueNode as AggregateDataValue, _ResultValue.Subfield);
                }
                else
                {
                    type = GetChannelDataType(_ValueNode.ObjectType);
                }
                _ResultValue.DataType = type;
                // Unlike the IsSelected setter, this MapEntry is built with the byte size of the
                // chosen channel type as its last argument.
                var entry = new MapEntry(_ResultValue.DataType, _Entry.CurrentLocation.Start, _Entry.ToolType, _Entry.CurrentToolName, _Entry.CurrentSlot.Id, _ResultValue.ObjectId, _ResultValue.ArrayIndex, _ResultValue.Subfield, _Entry.EntryScope, _sensorController.IndustrialEthernetMap.GetSectionIndexValue(), (uint)ChannelTypeHelper.GetRelevantTypeSize(_ResultValue.DataType));
                // UpdateEntry can return null, and in that case the result and the entry view
                // model keep the values already written above.
                var newEntry = _sensorController.IndustrialEthernetMap.UpdateEntry(entry);
                if (newEntry != null)
                {
                    UpdateResultChanged(newEntry);
                }
            }
            else
            {
                if (_ValueNode != null && _ValueNode is AggregateDataValue)
                {
                    // Members read their index from here, so moving the aggregate's spinner keeps
                    // every member on the same element.
                    foreach (var child in _children)
                    {
                        child._ArrayIndex = _ArrayIndex;
                    }
                }
            }
        }
        /// <summary>
        /// Gives the channel type used for fit checks and selection. Float and Integer32 list
        /// values map straight to float_t and int32_t. A data-less node whose parent is not an
        /// aggregate, such as the root, keeps the int16_t default.
        /// </summary>
        private ChannelDataType GetCurrentChannelDataType()
        {
            ChannelDataType type = ChannelDataType.int16_t;
            if (_ValueNode == null)
            {
                if (_Parent._ValueNode != null && _Parent._ValueNode is AggregateDataValue)
                {
                    type = GetMemberChannelDataType(_Parent._ValueNode as AggregateDataValue, _Subfield);
                }
            }
            else if (_ValueNode is FloatListValue)
            {
                type = ChannelDataType.float_t;
            }
            else if (_ValueNode is Integer32ListValue)
            {
                type = ChannelDataType.int32_t;
            }
            else
            {
                type = GetChannelDataType(_ValueNode.ObjectType);
            }
            return type;
        }
        /// <summary>
        /// Reads the member's type name from the aggregate's TypeDefs by subfield. For the barcode
        /// symbols aggregate, "String" members 10, 11 and 12 become String32, String64 and
        /// String100. For example, subfield 11 gives "String64" and so ChannelDataType.String64.
        /// Every other "String" member maps to String32.
        /// </summary>
        private static ChannelDataType GetMemberChannelDataType(AggregateDataValue valueNode, ushort subfield)
        {
            string typeString = valueNode.DictionaryObject.TypeDefs[subfield];
            if (typeString == "String" && valueNode.DictionaryObject.TextID == "Sensor.Inspection.Tools.Barcode.Results.Symbols")
            {
                if (subfield == 10)
                {
                    typeString = "String32";
                }
                else if (subfield == 11)
                {
                    typeString = "String64";
                }
                else if (subfield == 12)
                {
                    typeString = "String100";
                }
            }
            return GetChannelDataType(typeString);
        }
        /// <summary>
        /// Builds the type label shown for a member. The match ignores case, so "Uint16"
        /// upper-cases to "UINT16" and gives "16-bit unsigned". A name not listed, for example
        /// "String64", is returned as it stands.
        /// </summary>
        private string GetChannelDataTypeString(string s)
        {
            switch (s.ToUpperInvariant())
            {
                case "BOOLEAN":
                    // Booleans are labelled 8-bit only under CCLINKIE; every other protocol,
                    // listed or not, gets the 16-bit label.
                    switch (_sensorController.IndustrialEthernetMap.MapProtocol)
                    {
                        case ChannelProtocolType.EIP:
                        case ChannelProtocolType.PROFINET_IO:
                        case ChannelProtocolType.MODBUS_TCP:
                        case ChannelProtocolType.ETHERNET_IP:
                        case ChannelProtocolType.MELSEC:
                            return "16-bit boolean";
                        case ChannelProtocolType.CCLINKIE:
                            return "8-bit boolean";
                    }
                    return "16-bit boolean"; ;
                case "FLOAT":
                    return "32-bit float";
                case "INTEGER16":
                    return "16-bit integer";
                case "INTEGER32":
                    return "32-bit integer";
                case "UINT16":
                    return "16-bit unsigned";
                case "UINT32":
                    return "32-bit unsigned";
                default:
                    return s;
            }
        }
        /// <summary>
        /// Builds the type label for a plain value from its object type. Degree shows as a float,
        /// and any type not listed also falls back to "32-bit float".
        /// </summary>
        private string GetChannelDataTypeString(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.Boolean:
                    switch (_sensorController.IndustrialEthernetMap.MapProtocol)
                    {
                        case ChannelProtocolType.EIP:
                        case ChannelProtocolType.PROFINET_IO:
                        case ChannelProtocolType.MODBUS_TCP:
                        case ChannelProtocolType.ETHERNET_IP:
                        case ChannelProtocolType.MELSEC:
                            return "16-bit boolean";
                        case ChannelProtocolType.CCLINKIE:
                            return "8-bit boolean";
                    }
                    return "16-bit boolean";
                case ObjectType.Degree:
                    return "32-bit float";
                case ObjectType.Float:
                    return "32-bit float";
                case ObjectType.Integer16:
                    return "16-bit integer";
                case ObjectType.Integer32:
                    return "32-bit integer";
                case ObjectType.UInt16:
                    return "16-bit unsigned";
                case ObjectType.UInt32:
                    return "32-bit unsigned";
            }
            return "32-bit float";
        }
        /// <summary>
        /// Array maps to int32_t. Any object type not listed, for instance Point, Line or Circle,
        /// falls back to float_t.
        /// </summary>
        private static ChannelDataType GetChannelDataType(ObjectType type)
        {
            switch (type)
            {
                case ObjectType.Boolean:
                    return ChannelDataType.Bool;
                case ObjectType.Degree:
                    return ChannelDataType.float_t;
                case ObjectType.Float:
                    return ChannelDataType.float_t;
                case ObjectType.Integer16:
                    return ChannelDataType.int16_t;
                case ObjectType.Integer32:
                    return ChannelDataType.int32_t;
                case ObjectType.Array:
                    return ChannelDataType.int32_t;
                case ObjectType.UInt16:
                    return ChannelDataType.uint16_t;
                case ObjectType.UInt32:
                    return ChannelDataType.uint32_t;
            }
            return ChannelDataType.float_t;
        }
        /// <summary>
        /// Unlike the label mapping, this match is case-sensitive: "Uint16" matches, but "UInt16"
        /// would fall through to float_t. Plain "String" is treated as String32.
        /// </summary>
        private static ChannelDataType GetChannelDataType(string type)
        {
            switch (type)
            {
                case "Float":
                    return ChannelDataType.float_t;
                case "Boolean":
                    return ChannelDataType.Bool;
                case "Integer32":
                    return ChannelDataType.int32_t;
                case "Integer16":
                    return ChannelDataType.int16_t;
                case "Uint16":
                    return ChannelDataType.uint16_t;
                case "Uint32":
                    return ChannelDataType.uint32_t;
                case "String":
                case "String32":
                    return ChannelDataType.String32;
                case "String64":
                    return ChannelDataType.String64;
                case "String100":
                    return ChannelDataType.String100;
            }
            return ChannelDataType.float_t;
        }
        /// <summary>
        /// Allow-list of object types that may appear in the tree; any type not named here returns
        /// false, and that value is skipped.
        /// </summary>
        public static bool UpstreamListIncludeDataValueType(DataValue dataValue)
        {
            ObjectType type = dataValue.ObjectType;
            switch (type)
            {
                case ObjectType.Boolean:
                case ObjectType.Integer32:
                case ObjectType.Integer16:
                case ObjectType.Integer32List:
                case ObjectType.Array:
                case ObjectType.Float:
                case ObjectType.Degree:
                case ObjectType.FloatList:
                case ObjectType.Point:
                case ObjectType.PointList:
                case ObjectType.EdgeList:
                case ObjectType.Line:
                case ObjectType.Circle:
                case ObjectType.Aggregate:
                case ObjectType.AggregateList:
                return true;
            }
            return false;
        }
        /// <summary>
        /// Exclusion list applied after the type check. Numeric ids and text-id prefixes are tested
        /// first, then exact text ids. Any text id that contains "History" anywhere is dropped.
        /// </summary>
        public static bool UpstreamListIncludeDataValueNode(DataValue dataValue)
        {
            if (dataValue.NumericID == 11648) return false; // Camera AE area X
            if (dataValue.NumericID == 11649) return false; // Camera AE area Y
            if (dataValue.NumericID == 11650) return false; // Camera AE area width
            if (dataValue.NumericID == 11651) return false; // Camera AE area height
            if (dataValue.NumericID == 10076) return false; // History Index
            if (dataValue.TextID == "Sensor.Inspection.Tools.Camera.Results.AutoExposureProgress") return false; // Camera AE progress, ephemeral
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Math.Results.ValuesUsed")) return false;   // Math Values used
            if (dataValue.TextID.Contains("History")) return false;
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Blob.Results.Range")) return false;
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Blob.Results.Indexes")) return false;
            if (dataValue.TextID.StartsWith("Sensor.Inspection.Tools.Barcode.Tests")) return false;
            switch (dataValue.TextID)
            {
                    case "Sensor.Inspection.Tools.Match.Results.TeachBufferFull":
                    case "Sensor.Inspection.Tools.Match.Results.SearchBufferFull":
                    case "Sensor.Inspection.Tools.Match.Results.NearMatches":
                    case "Sensor.Inspection.Tools.Match.Results.MatchPercentageRange":
                    case "Sensor.Inspection.Tools.Object.Results.MaxDarkWidth":
                    case "Sensor.Inspection.Tools.Object.Results.MinDarkWidth":
                    case "Sensor.Inspection.Tools.Object.Results.MaxBrightWidth":
                    case "Sensor.Inspection.Tools.Object.Results.MinBrightWidth":
                    case "Sensor.Inspection.Tools.Object.Results.EdgeProfileRange":
                    case "Sensor.Inspection.Tools.Object.Results.EdgeStrengthRange":
                    case "Sensor.Inspection.Tools.Base.Results.AnnotationClipped":
                    case "Sensor.Inspection.Tools.Base.Results.PartialResults":
                    case "Sensor.Inspection.Tools.Base.Results.ResultAnchor":
                    case "Sensor.Inspection.Tools.Base.Tests.Counts.Pass":
                    case "Sensor.Inspection.Tools.Edge.Results.EdgeStrengthRange":
                    case "Sensor.Inspection.Tools.Edge.Results.EdgeProfileRange":
                    case "Sensor.Inspection.Tools.Blemish.Results.EdgeLengthRange":
                    case "Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.X":
                    case "Sensor.Inspection.Tools.Blob.Results.Range.Radius.MinPosition.Y":
                    case "Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.X":
                    case "Sensor.Inspection.Tools.Blob.Results.Range.Radius.MaxPosition.Y":
                    case "Sensor.Inspection.Tools.Blob.Results.Range.Centroid.X":
                    case "Sensor.Inspection.Tools.Blob.Results.Range.Centroid.Y":
                    case "Sensor.Inspection.Tools.Barcode.Results.Grade":
                    case "Sensor.Inspection.Tools.LocateEx.Results.EdgeProfileRange":
                    case "Sensor.Inspection.Tools.LocateEx.Results.EdgeStrengthRange":
                    case "Sensor.Inspection.Tools.LineDetect.Results.MeasuredResult":
                    case "Sensor.Inspection.Tools.LineDetect.Results.IterationLimit":
                    case "Sensor.Inspection.Tools.CircleDetect.Results.IterationLimit":
                    {
                        return false;
                    }
            }
            return true;
        }
        #endregion // Constructors

        #region Model

        public ISensorController SensorController { get { return _sensorController; } }
        public NodeViewModel Parent { get { return _Parent; } }
        public string ID { get { return _ID; } }
        public DataValue ValueNode { get { return _ValueNode; } }
        /// <summary>
        /// Data-less nodes are never lists, so the root and aggregate members report false here.
        /// </summary>
        public bool IsList { get { return _ValueNode != null && _ValueNode.IsList; } }
        public bool IsGroupingNode { get { return false; } }
        public bool IsAggregateParentNode { get { return _ValueNode != null && _ValueNode is AggregateDataValue; } }
        /// <summary>
        /// False for the root, whose parent is null, and false for children of non-aggregate
        /// values.
        /// </summary>
        public bool IsAggregateChildNode { get { return _Parent != null && _Parent._ValueNode is AggregateDataValue; } }
        /// <summary>
        /// Aggregate parents are never selectable, only their members are. Any other node is
        /// selectable only if the map says its channel type will fit at the entry's current start
        /// location.
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                if (IsAggregateParentNode) { return false; }
                ChannelDataType type = GetCurrentChannelDataType();
                return _sensorController.IndustrialEthernetMap.WillThisFit(_Entry.CurrentLocation.Start, (int)_Entry.CurrentLocation.Start, type);
            }
        }
        /// <summary>
        /// The getter has side effects: it refreshes the _IsSelected cache and consumes the
        /// one-shot mouse-over flag.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // Set by MouseOverCommand. The first read after the flag is set clears it. A
                // selected node then drops its cached selection and reads false; an unselected
                // node passes false to the setter of every node under its parent, this one
                // included.
                if (_isMouseOverFlag)
                {
                    _isMouseOverFlag = false;
                    if (_IsSelected)
                    {
                        _IsSelected = false;
                        return _IsSelected;
                    }
                    foreach (var child in _Parent.ChildrenRecursive)
                    {
                        child.IsSelected = false;
                    }
                    return _IsSelected;
                }
                // A node that no longer fits at the entry's start reads as unselected, even if the
                // result still points at it.
                if (!IsSelectable)
                {
                    _IsSelected = false;
                    return false;
                }
                // A member matches when both the object id and the subfield match the result; the
                // root never matches.
                if (_ValueNode == null)
                {
                    if (_Parent._ValueNode != null && _Parent._ValueNode is AggregateDataValue)
                    {
                        _IsSelected = (_ResultValue.ObjectId == _ObjectId && _ResultValue.Subfield == _Subfield);
                        return (_ResultValue.ObjectId == _ObjectId && _ResultValue.Subfield == _Subfield);
                    }
                    _IsSelected = false;
                    return false;
                }
                // Only the object id is compared, so a list node reads as selected whatever array
                // index the result holds.
                _IsSelected = (_ValueNode.NumericID == _ResultValue.ObjectId);
                return (_ValueNode.NumericID == _ResultValue.ObjectId);
            }
            // Only a change to true is acted on; assigning false, or the value already cached,
            // leaves the node and the result unchanged.
            set
            {
                if (!IsSelectable) { return; }
                if (_IsSelected != value)
                {
                    if (value)
                    {
                        _ResultValue.ObjectId = _ObjectId;
                        // Members hide their own spinner, so they take the index from their parent
                        // aggregate.
                        if (IsAggregateChildNode)
                        {
                            _ResultValue.ArrayIndex = _Parent.ArrayIndex;
                        }
                        else
                        {
                            _ResultValue.ArrayIndex = _ArrayIndex;
                        }
                        _ResultValue.Subfield = _Subfield;
                        _ResultValue.DataType = GetCurrentChannelDataType();
                        var entry = new MapEntry(_ResultValue.DataType, _Entry.CurrentLocation.Start, _Entry.ToolType, _Entry.CurrentToolName, _Entry.CurrentSlot.Id, _ResultValue.ObjectId, _ResultValue.ArrayIndex, _ResultValue.Subfield, _Entry.EntryScope, _sensorController.IndustrialEthernetMap.GetSectionIndexValue(), 20, 0, 0, 0, _Entry.CurrentSlot.Flag);
                        var newEntry = _sensorController.IndustrialEthernetMap.UpdateEntry(entry);
                        // If UpdateEntry returns null, the result keeps the fields written above
                        // while the node stays unselected and no change is raised.
                        if (newEntry != null)
                        {
                            UpdateResultChanged(newEntry);
                            // The map is re-checked for gaps starting at the location the map
                            // actually stored, and then the entry's drop-down is closed.
                            _Entry.MapViewModel.CheckMapGapsAfterEntryUpdate((int)newEntry.StartLocation);
                            _IsSelected = value;
                            NotifyPropertyChanged("IsSelected");
                            _Entry.IsOpen = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True if this node or any node below it reads as selected. Each read goes through the
        /// IsSelected getter, with its side effects.
        /// </summary>
        public bool IsSelectedChild { get { return IsSelected || ChildrenRecursive.Any(c => c.IsSelected); } }
        /// <summary>
        /// Lazy depth-first, pre-order walk: each child is yielded before its own descendants.
        /// </summary>
        public IEnumerable<NodeViewModel> ChildrenRecursive
        {
            get
            {
                foreach (var child in _children)
                {
                    yield return child;

                    foreach (var c in child.ChildrenRecursive)
                        yield return c;
                }
            }
        }
        /// <summary>
        /// A new command is built on every read. It sets the mouse-over flag and raises IsSelected
        /// so that the next getter call runs the mouse-over branch.
        /// </summary>
        public DelegateCommand MouseOverCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (IsSelectable)
                    {
                        _isMouseOverFlag = true;
                        NotifyPropertyChanged("IsSelected");
                    }
                });
            }
        }
        public DelegateCommand ToggleCommand
        {
            get
            {
                // The command parameter is ignored; the node is only ever selected, never
                // deselected, through this command.
                return new DelegateCommand((o) =>
                {
                    if (IsSelectable)
                    {
                        IsSelected = true;
                    }
                });
            }
        }
        public DelegateCommand ToggleCommand2
        {
            get
            {
                // Same action as ToggleCommand, but CanToggle also lets the command report itself
                // disabled when the node does not fit.
                return new DelegateCommand(OnToggle2, CanToggle);
            }
        }
        void OnToggle2()
        {
            if (IsSelectable)
            {
                IsSelected = true;
            }
        }
        bool CanToggle()
        {
            return IsSelectable;
        }
        /// <summary>
        /// Increase has no upper bound. Decrease stops at 1: from index 1, 1 - 1 = 0 fails the
        /// check and nothing changes. Unlike the ArrayIndex setter, neither direction closes the
        /// entry's drop-down.
        /// </summary>
        public DelegateCommand<SpinEventArgs> IndexSpinCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(param =>
                {
                    switch (param.Direction)
                    {
                        case SpinDirection.Increase:
                            _ArrayIndex++;
                            NotifyPropertyChanged("ArrayIndex");
                            UpdateIndexChanged();
                            break;
                        case SpinDirection.Decrease:
                            if (ArrayIndex - 1 >= 1)
                            {
                                _ArrayIndex--;
                                NotifyPropertyChanged("ArrayIndex");
                                UpdateIndexChanged();
                            }
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Values below 1 and the current value are ignored. A real change raises ArrayIndex,
        /// rewrites the map entry through UpdateIndexChanged and closes the entry's drop-down.
        /// </summary>
        public uint ArrayIndex { get { return _ArrayIndex; } set { if (_ArrayIndex != value) { if (value >= 1) { _ArrayIndex = value; NotifyPropertyChanged("ArrayIndex"); UpdateIndexChanged(); _Entry.IsOpen = false; } } } }
        /// <summary>
        /// Only meaningful on aggregate members, where the parent's constructor sets it to the
        /// member's TypeDefs key.
        /// </summary>
        public ushort Subfield { get { return _Subfield; } set { _Subfield = value; } }
        /// <summary>
        /// Edge lists from tools whose text id starts with Locate (LocateEx included), LineDetect
        /// or CircleDetect get no spinner. Otherwise the spinner shows for list nodes that are not
        /// aggregate members.
        /// </summary>
        public bool ShowIndexSpinner
        {
            get
            {
                if (_ValueNode != null)
                {
                    if (_ValueNode.TextID.StartsWith("Sensor.Inspection.Tools.Locate") || _ValueNode.TextID.StartsWith("Sensor.Inspection.Tools.LineDetect") || _ValueNode.TextID.StartsWith("Sensor.Inspection.Tools.CircleDetect"))
                    {
                        if (_ValueNode is EdgeListValue)
                        {
                            return false;
                        }
                    }
                }
                return IsList && !IsAggregateChildNode;
            }
        }
        /// <summary>
        /// Type label for display. Members use their parent's type-definition name for their
        /// subfield; aggregates and the root show nothing; Float and Integer32 lists have fixed
        /// labels; other values use the object type of their dictionary object.
        /// </summary>
        public string ValueNodeString
        {
            get
            {
                if (_ValueNode == null)
                {
                    if (_Parent._ValueNode != null && _Parent._ValueNode is AggregateDataValue)
                    {
                        var valueNode = (_Parent._ValueNode as AggregateDataValue);
                        return GetChannelDataTypeString(valueNode.DictionaryObject.TypeDefs[_Subfield]);
                    }
                    return "";
                }
                if (_ValueNode is AggregateDataValue)
                {
                    return "";
                }
                else if (_ValueNode is FloatListValue)
                {
                    return "32-bit float";
                }
                else if (_ValueNode is Integer32ListValue)
                {
                    return "32-bit integer";
                }
                else
                {
                    return GetChannelDataTypeString(_ValueNode.DictionaryObject.ObjectType);
                }
            }
        }
        #endregion // Model

        #region Fields

        readonly ISensorController _sensorController;
        readonly NodeViewModel _Parent;
        readonly string _ID;
        /// <summary>
        /// Null for the root and for aggregate members; many members branch on this.
        /// </summary>
        readonly DataValue _ValueNode;
        readonly string _Path;
        /// <summary>
        /// Holds the current choice of object, index, subfield and type that selection and index
        /// changes write into.
        /// </summary>
        ResultValue _ResultValue;
        /// <summary>
        /// The value's NumericID for data nodes, a copy of the parent's id for members, and 0 for
        /// the root.
        /// </summary>
        uint _ObjectId;
        /// <summary>
        /// 1-based for list values and for members, which start at 1 or at the index already held
        /// by the result.
        /// </summary>
        uint _ArrayIndex;
        ushort _Subfield;
        MapEntryVM _Entry;
        /// <summary>
        /// Cache refreshed by every read of IsSelected; the getter, not this field, decides what is
        /// reported.
        /// </summary>
        bool _IsSelected;
        /// <summary>
        /// One-shot flag, set by MouseOverCommand and cleared by the next IsSelected read.
        /// </summary>
        bool _isMouseOverFlag;
        protected readonly List<NodeViewModel> _children = new List<NodeViewModel>();

        #endregion // Fields

        #region IReadOnlyList<NodeViewModel>
        /// <summary>
        /// Indexes direct children only; an out-of-range index throws, as List does.
        /// </summary>
        public NodeViewModel this[int index] { get { return _children[index]; } }

        public int Count { get { return _children.Count; } }

        public System.Collections.Generic.IEnumerator<NodeViewModel> GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion // IReadOnlyList<NodeViewModel>

        /// <summary>
        /// Key for localised text. Data nodes use their value's own key. The root builds "VCI_ROOT"
        /// from its ID "root". A member appends its upper-cased ID to its parent's key: a parent
        /// key K and member ID "x" give "K_X".
        /// </summary>
        public string TextKeyName
        {
            get
            {
                if (IsGroupingNode)
                {
                    return "VCI_" + (_Path ?? "").Replace(".", "_").ToUpperInvariant();
                }

                if (IsAggregateChildNode || _ValueNode == null)
                {
                    if (_Parent == null)
                        return "VCI_" + ID.Replace('.', '-').ToUpperInvariant();
                    else return Parent.TextKeyName + "_" + ID.ToUpperInvariant();
                }

                return _ValueNode.TextKeyName;
            }
        }

        /// <summary>
        /// Raises ArrayIndex without changing it, so anything listening re-reads the index that is
        /// stored.
        /// </summary>
        public void RevertIndexValue()
        {
            NotifyPropertyChanged(() => this.ArrayIndex);
        }

        /// <summary>
        /// Data-less nodes (the root and aggregate members) have no fallback text of their own, so
        /// they fall back to the fixed "Null Node".
        /// </summary>
        public string TextFallbackValue
        {
            get
            {
                if (_ValueNode == null)
                {
                    return "Null Node";
                }

                return _ValueNode.TextFallbackValue;
            }
        }
    }


}
