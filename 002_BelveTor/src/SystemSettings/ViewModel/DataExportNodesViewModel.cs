/*
 * Builds the tree of results that one data export map entry's picker offers, and writes the picked
 * result back to that entry. DataExportNodesViewModel chooses the node type, and CreateTree hangs
 * the matching sensor values under an empty root. Each DataExportNodeViewModel wraps a DataValue,
 * or wraps nothing when it stands for one member of an aggregate value; such a member is
 * identified by the aggregate's object id and a subfield. Choosing a node writes its object id,
 * array index and subfield into the ResultValue it was built with, assigns that ResultValue to the
 * entry's CurrentResultValue and closes the entry's popup. Changing a list's index on the exported
 * node also recomputes the channel data type and refreshes the entry.
 */
using System;
using System.Collections.Generic;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.ViewModel;
using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTor.SystemSettings.ViewModel
{
	/// <summary>
	/// Holds the picker tree for one entry; only the Inspection type sets _IsInspectionEntry.
	/// </summary>
	public class DataExportNodesViewModel : ViewModelBase
	{
		#region Fields

		private ResultValue _SelectedResultValue;
		private bool _IsInspectionEntry;

		#endregion

		#region Properties

		public Tool Tool { get; private set; }
		public DataExportNodeViewModel RootNode { get; private set; }
		public ISensorController SensorController { get; private set; }
		public DataExportMapEntryVM Entry { get; private set; }

		#endregion

		#region Constructor
		/// <summary>
		/// tool is read only for the Tool type, so Inspection and Global trees can be built with a
		/// null tool; a type outside the three cases leaves RootNode null.
		/// </summary>
		public DataExportNodesViewModel(DataExportMapEntryVM entry, ISensorController controller, Tool tool, ResultValue resultValue, DataExportNodeType type)
		{
			SensorController = controller;
			Tool = tool;
			Entry = entry;
			_SelectedResultValue = resultValue;

			if (type == DataExportNodeType.Inspection)
			{
				_IsInspectionEntry = true;
				RootNode = DataExportNodeViewModel.CreateTree(entry, controller, null, resultValue, null, DataExportNodeType.Inspection);
			}
			else if (type == DataExportNodeType.Global)
			{
				RootNode = DataExportNodeViewModel.CreateTree(entry, controller, null, resultValue, null, DataExportNodeType.Global);
			}
			else if (type == DataExportNodeType.Tool)
			{
				RootNode = DataExportNodeViewModel.CreateTree(entry, controller, tool.Results, resultValue, tool.ToolNameValue, DataExportNodeType.Tool);
			}
		}
		#endregion
	}

	/// <summary>
	/// A node of the picker tree; it is also the read-only list of its own children, so a view can
	/// walk the tree through the node itself.
	/// </summary>
	public class DataExportNodeViewModel : ViewModelBase, IReadOnlyList<DataExportNodeViewModel>, ILanguageResource
	{
		#region Fields

		private readonly ISensorController _sensorController;
		private readonly DataExportNodeViewModel _Parent;
		/// <summary>
		/// "root" for the root, the value's TextID for value nodes, and the type-def secondary key
		/// for aggregate members.
		/// </summary>
		private readonly string _ID;
		private readonly DataValue _ValueNode;
		private ResultValue _ResultValue;
		/// <summary>
		/// The selection this node writes on choose: the values start as a copy of the result
		/// value, and the constructor or the parent then overrides them.
		/// </summary>
		private uint _ObjectId;
		private uint _ArrayIndex;
		private ushort _Subfield;
		private DataExportMapEntryVM _Entry;
		private bool _IsSelected;
		private bool _isMouseOverFlag;
		protected readonly List<DataExportNodeViewModel> _children = new List<DataExportNodeViewModel>();

		#endregion

		#region Properties

		public bool IsAggregateChildNode
		{
			get { return _Parent != null && _Parent._ValueNode is AggregateDataValue; }
		}

		public string TextKeyName
		{
			// Nodes without a value build a key from their ID. Example: the root with ID "root"
			// gives "VCI_ROOT", and a member "width" under a parent keyed "K" gives "K_WIDTH";
			// dots become dashes only when there is no parent.
			get
			{
				if (IsAggregateChildNode || _ValueNode == null)
				{
					if (_Parent == null)
						return "VCI_" + _ID.Replace(".", "-").ToUpperInvariant();
					else
						return _Parent.TextKeyName + "_" + (_ID.ToUpperInvariant());
				}
				return _ValueNode.TextKeyName;
			}
		}

		public string TextFallbackValue
		{
			get
			{
				if (_ValueNode == null)
					return "Null Node";
				return _ValueNode.TextFallbackValue;
			}
		}

		public int Count
		{
			get { return _children.Count; }
		}

		public DataExportNodeViewModel this[int index]
		{
			get { return _children[index]; }
		}

		public IEnumerator<DataExportNodeViewModel> GetEnumerator()
		{
			return _children.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		public bool IsList
		{
			get { return _ValueNode != null && _ValueNode.IsList; }
		}

		public bool IsAggregateParentNode
		{
			get { return _ValueNode != null && _ValueNode is AggregateDataValue; }
		}

		/// <summary>
		/// An aggregate parent cannot be chosen; only its members can.
		/// </summary>
		public bool IsSelectable
		{
			get
			{
				if (IsAggregateParentNode)
				{
					return false;
				}
				return true;
			}
		}

		public bool IsSelected
		{
			// A pending mouse-over (set by MouseOverCommand) is consumed by the next read. A
			// chosen node then reads false; otherwise IsSelected is set to false on every node
			// under the parent, including this one.
			get
			{
				if (_isMouseOverFlag)
				{
					_isMouseOverFlag = false;
					if (_IsSelected)
					{
						_IsSelected = false;
						return _IsSelected;
					}

					foreach (var node in _Parent.ChildrenRecursive)
					{
						node.IsSelected = false;
					}				
					return _IsSelected;
				}

				if (!IsSelectable)
				{
					_IsSelected = false;
					return false;
				}

				// An aggregate member counts as chosen when both the object id and the subfield
				// match the result value; the root and other value-less nodes never do.
				if (_ValueNode == null)
				{
					if (_Parent._ValueNode is AggregateDataValue)
					{
						_IsSelected = (_ResultValue.ObjectId == _ObjectId && _ResultValue.Subfield == _Subfield);
						return (_ResultValue.ObjectId == _ObjectId && _ResultValue.Subfield == _Subfield);
					}
					_IsSelected = false;
					return false;
				}

				// Value nodes match on the object id alone, so a list reads as chosen whatever its
				// array index.
				_IsSelected = true;
				return (_ValueNode.NumericID == _ResultValue.ObjectId);
			}
			// Only a change to true acts. An aggregate member takes the array index from its
			// parent because the spinner sits on the parent. Example: subfield 3 under aggregate
			// 120 whose parent index is 2 writes ObjectId 120, ArrayIndex 2, Subfield 3.
			set
			{
				if (!IsSelectable)
				{
					return;
				}

				if (_IsSelected != value)
				{
					if (value)
					{
						if (!_IsSelected)
						{
							_ResultValue.ObjectId = _ObjectId;
							if (IsAggregateChildNode)
							{
								_ResultValue.ArrayIndex = _Parent.ArrayIndex;
							}
							else
							{
								_ResultValue.ArrayIndex = _ArrayIndex;
							}
							_ResultValue.Subfield = _Subfield;
						}
						_IsSelected = value;
						NotifyPropertyChanged("IsSelected");
						_Entry.CurrentResultValue = _ResultValue;
						_Entry.IsOpen = false;
					}
				}
			}
		}

		/// <summary>
		/// Lazy depth-first walk that yields each child before that child's own descendants.
		/// </summary>
		public IEnumerable<DataExportNodeViewModel> ChildrenRecursive
		{
			get
			{
				foreach (var child in _children)
				{
					yield return child;
					foreach (var c in child.ChildrenRecursive)
					{
						yield return c;
					}
				}
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// An aggregate gets one value-less child for each type-def member that data export
		/// supports. Each child carries the aggregate's id, the member key as its subfield, and the
		/// aggregate's index when that aggregate is the exported object.
		/// </summary>
		public DataExportNodeViewModel(DataExportMapEntryVM entry, ISensorController controller, DataExportNodeViewModel parent, DataValue dataValue, string id, ResultValue resultValue)
		{
			_Entry = entry;
			_sensorController = controller;
			_ValueNode = dataValue;
			_Parent = parent;
			_ID = id;
			_ResultValue = resultValue;
			_ObjectId = resultValue.ObjectId;
			_ArrayIndex = resultValue.ArrayIndex;
			_Subfield = resultValue.Subfield;

			if (dataValue != null)
			{
				_ObjectId = (uint)_ValueNode.NumericID;

				if (_ValueNode.IsList)
				{
					// Array indexes are 1-based. A list starts at 1 unless it is the object
					// already exported, in which case it keeps the exported index.
					_ArrayIndex = 1;
					if (_ObjectId == _ResultValue.ObjectId)
					{
						_ArrayIndex = _ResultValue.ArrayIndex;
					}
				}

				if (_ValueNode is AggregateDataValue)
				{
					var agg = _ValueNode as AggregateDataValue;
					// Example: type-def key 3 becomes child._Subfield 3, and that key's secondary
					// key becomes the child's ID.
					foreach (int index in ((DataValue)agg).DictionaryObject.TypeDefs.Keys)
					{
						string ID = ((DataValue)agg).DictionaryObject.TypeDefs.SecondaryKey(index);
						if (agg.MemberSupportedByDataExport(index))
						{
							DataExportNodeViewModel child = new DataExportNodeViewModel(_Entry, controller, this, null, ID, resultValue);

							child._ObjectId = (uint)((DataValue)agg).NumericID;
							if (((DataValue)agg).NumericID == (int)_ResultValue.ObjectId)
							{
								child._ArrayIndex = _ResultValue.ArrayIndex;
							}
							else
							{
								child._ArrayIndex = 1;
							}
							child._Subfield = (ushort)index;
							_children.Add(child);
						}
					}
				}
			}
		}
		#endregion

		#region Static Creation Method

		/// <summary>
		/// Create tree
		/// </summary>
		public static DataExportNodeViewModel CreateTree(DataExportMapEntryVM entry, ISensorController controller, IEnumerable<DataValue> values, ResultValue resultValue, DataValue toolName, DataExportNodeType type)
		{
			// The root is always returned; it has no children when there is no sensor. The
			// Inspection order is fixed, and the image filename node is added only when it exists.
			// Global adds the input string only if the controller supports it. Tool needs non-null
			// toolName and values; the name node goes first, then each value passing both upstream
			// filters.
			DataExportNodeViewModel root = new DataExportNodeViewModel(entry, controller, null, null, "root", resultValue);

			Sensor currentSensor = ((IInspectionNotifier)controller).Sensor;
			if (currentSensor == null)
			{
				return root;
			}

			root._children.Clear();
			if (type == DataExportNodeType.Inspection)
			{

				DataExportNodeViewModel nvm = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.InspectionResultNameValue, currentSensor.Inspection.SensorNameValue.TextID, resultValue);
				DataExportNodeViewModel num = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.InspectionNumberValue, currentSensor.Inspection.InspectionNumberValue.TextID, resultValue);
				DataExportNodeViewModel pass = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.InspectionPass, currentSensor.Inspection.InspectionPass.TextID, resultValue);
				DataExportNodeViewModel frameNumber = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.FrameNumberValue, currentSensor.Inspection.FrameNumberValue.TextID, resultValue);
				DataExportNodeViewModel exec = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.ExecutionTimeValue, currentSensor.Inspection.ExecutionTimeValue.TextID, resultValue);
				DataExportNodeViewModel pass1 = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.HistoryTotalPassedValue, currentSensor.Inspection.HistoryTotalPassedValue.TextID, resultValue);
				DataExportNodeViewModel fail = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.HistoryTotalFailedValue, currentSensor.Inspection.HistoryTotalFailedValue.TextID, resultValue);
				DataExportNodeViewModel missed = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.HistoryTotalMissedTriggersValue, currentSensor.Inspection.HistoryTotalMissedTriggersValue.TextID, resultValue);
				DataExportNodeViewModel imgfilename = (currentSensor.Inspection.ImageExportExportFilename != null) ? new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.ImageExportExportFilename, currentSensor.Inspection.ImageExportExportFilename.TextID, resultValue) : null;

				root._children.Add(nvm);
				root._children.Add(num);
				root._children.Add(pass);
				root._children.Add(frameNumber);
				root._children.Add(exec);
				root._children.Add(pass1);
				root._children.Add(fail);
				root._children.Add(missed);
				if (imgfilename != null)
					root._children.Add(imgfilename);
			}
			else if (type == DataExportNodeType.Global)
			{
				DataExportNodeViewModel nvm = new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.GlobalCRCValue, currentSensor.Inspection.GlobalCRCValue.TextID, resultValue);
				root._children.Add(nvm);

				if (controller.SupportsInputString)
				{
					root._children.Add(new DataExportNodeViewModel(entry, controller, root, currentSensor.Inspection.InputStringValue, currentSensor.Inspection.InputStringValue.TextID, resultValue));
				}
			}
			else if (type == DataExportNodeType.Tool)
			{
				//Create and Add the Tool name node first
				DataExportNodeViewModel toolNameNode;
				toolNameNode = new DataExportNodeViewModel(entry, controller, root, toolName, toolName.TextID, resultValue);
				root._children.Add(toolNameNode);

				//Create and Add the other nodes not including the tool name
				foreach (DataValue value in values)
				{
					if (NodeViewModel.UpstreamListIncludeDataValueType(value) && (NodeViewModel.UpstreamListIncludeDataValueNode(value)))
					{
						toolNameNode = new DataExportNodeViewModel(entry, controller, root, value, value.TextID, resultValue);
						root._children.Add(toolNameNode);
					}
				}
			}
			return root;
		} //method
		
		#endregion

		#region Commands

		/// <summary>
		/// Each read creates a new command. Raising IsSelected makes the bound view read the getter
		/// again, which consumes the flag.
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

		/// <summary>
		/// CanToggle mirrors IsSelectable, so the command is disabled on aggregate parents.
		/// </summary>
		public DelegateCommand ToggleCommand2
		{
			get
			{
				return new DelegateCommand(OnToggle2, CanToggle);
			}
		}

		private void OnToggle2()
		{
			if (IsSelectable)
			{
				IsSelected = true;
			}
		}

		private bool CanToggle()
		{
			return IsSelectable;
		}

		/// <summary>
		/// Increase has no upper bound, and decrease stops at 1. Example: at index 1 a decrease
		/// checks 0 &gt;= 1, which fails, so nothing changes. Unlike the ArrayIndex setter,
		/// spinning leaves the popup open.
		/// </summary>
		public DelegateCommand<Microsoft.Windows.Controls.SpinEventArgs> IndexSpinCommand
		{
			get
			{
				return new DelegateCommand<Microsoft.Windows.Controls.SpinEventArgs>((param) =>
				{
					switch (param.Direction)
					{
						case Microsoft.Windows.Controls.SpinDirection.Increase:
							{
								_ArrayIndex++;
								NotifyPropertyChanged("ArrayIndex");
								UpdateIndexChanged();
								break;
							}
						case Microsoft.Windows.Controls.SpinDirection.Decrease:
							{
								if (ArrayIndex - 1 >= 1)
								{
									_ArrayIndex--;
									NotifyPropertyChanged("ArrayIndex");
									UpdateIndexChanged();
								}
								break;
							}
					}
				});
			}
		}

		/// <summary>
		/// 0 and unchanged values are ignored. An accepted index updates the export and closes the
		/// entry's popup.
		/// </summary>
		public uint ArrayIndex
		{
			get { return _ArrayIndex; }
			set
			{
				if (_ArrayIndex != value)
				{
					if (value >= 1)
					{
						_ArrayIndex = value;
						NotifyPropertyChanged(() => ArrayIndex);
						UpdateIndexChanged();
						_Entry.IsOpen = false;
					}
				}
			}
		}

		/// <summary>
		/// Lists show a spinner unless they are aggregate members, which use their parent's
		/// spinner. Edge lists of Locate, LineDetect and CircleDetect tools never show one.
		/// </summary>
		public bool ShowIndexSpinner
		{
			get
			{
				if (_ValueNode != null)
				{
					if (_ValueNode.TextID.StartsWith("Sensor.Inspection.Tools.Locate") ||
						_ValueNode.TextID.StartsWith("Sensor.Inspection.Tools.LineDetect") ||
						_ValueNode.TextID.StartsWith("Sensor.Inspection.Tools.CircleDetect"))
					{
						// skip the edge list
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
		/// An aggregate member shows its type-def type normalized by GetChannelDataTypeString. An
		/// aggregate itself shows nothing, and float and integer lists show fixed names.
		/// </summary>
		public string ValueNodeString
		{
			get
			{
				if (_ValueNode == null)
				{
					if (_Parent._ValueNode != null && _Parent._ValueNode is AggregateDataValue)
					{
						return GetChannelDataTypeString(((_Parent._ValueNode as AggregateDataValue)).DictionaryObject.TypeDefs[_Subfield]);
					}
					else
					{
						return "";
					}
				}

				if (_ValueNode is AggregateDataValue)
				{
					return "";
				}
				if (_ValueNode is FloatListValue)
				{
					return "Float";
				}
				if (_ValueNode is Integer32ListValue)
				{
					return "Integer";
				}
				return DataExportMapEntryVM.GetChannelDataTypeString(_ValueNode.DictionaryObject.ObjectType, 0);
			}
		}

		/// <summary>
		/// When this node's object is the exported one, its index (lists only) and a freshly
		/// computed data type go to the result value and the entry is refreshed. Otherwise an
		/// aggregate copies the index into each of its members.
		/// </summary>
		private void UpdateIndexChanged()
		{
			if (_ResultValue.ObjectId == _ObjectId)
			{
				if (_ValueNode.IsList)
				{
					_ResultValue.ArrayIndex = _ArrayIndex;
				}

				// Float is the default, and it stays Float for a value-less node whose parent is
				// not an aggregate.
				ChannelDataType dataType = ChannelDataType.Float;
				if (_ValueNode == null)
				{
					if (_Parent._ValueNode != null && _Parent._ValueNode is AggregateDataValue)
					{
						dataType = GetChannelDataType(((_Parent._ValueNode as AggregateDataValue)).DictionaryObject.TypeDefs[_Subfield]);
					}
				}
				else if (_ValueNode is AggregateDataValue)
				{
					// For an aggregate, the exported result's subfield picks the member whose type
					// is used.
					dataType = GetChannelDataType(((_ValueNode as AggregateDataValue)).DictionaryObject.TypeDefs[_ResultValue.Subfield]);
				}
				else
				{
					dataType = GetChannelDataType(_ValueNode.ObjectType);
				}
				_ResultValue.DataType = dataType;
				
				_Entry.UpdateBaseEntry(true, true);
				_Entry.NotifyPropertyChanged("CurrentResult");
			}
			else
			{
				if (_ValueNode != null && _ValueNode is AggregateDataValue)
				{
					foreach (var child in _children)
					{
						child._ArrayIndex = _ArrayIndex;
					}
				}
			}
		}

		/// <summary>
		/// Enumeration, list and unknown types take the width of their element or fall back to
		/// Float. Example: Int32List maps to Signed32, and BooleanEvent maps to Unsigned8.
		/// </summary>
		private static ChannelDataType GetChannelDataType(ObjectType type)
		{
			switch (type)
			{
				case ObjectType.BooleanEvent:
					return ChannelDataType.Unsigned8;
				case ObjectType.Enumeration:
					return ChannelDataType.Float;
				case ObjectType.Float:
					return ChannelDataType.Float;
				case ObjectType.FloatList:
					return ChannelDataType.Float;
				case ObjectType.Int16:
					return ChannelDataType.Signed16;
				case ObjectType.Int32:
					return ChannelDataType.Signed32;
				case ObjectType.Int32List:
					return ChannelDataType.Signed32;
				case ObjectType.UInt16:
					return ChannelDataType.Unsigned16;
				case ObjectType.UInt32:
					return ChannelDataType.Unsigned32;
				case ObjectType.String:
					return ChannelDataType.String;
				default:
					return ChannelDataType.Float;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Example: "Integer16" and "INTEGER32" both fall to
		/// the default Float.
		/// </summary>
		public static ChannelDataType GetChannelDataType(string type)
		{
			switch (type)
			{
				case "Float":
					return ChannelDataType.Float;
				case "Boolean":
					return ChannelDataType.Unsigned8;
				case "Integer32":
					return ChannelDataType.Signed32;
				case "String":
					return ChannelDataType.String;
				default:
					return ChannelDataType.Float;
			}
		}

		/// <summary>
		/// Matching ignores case. Example: "uint16" gives "Integer", and an unlisted name is
		/// returned unchanged.
		/// </summary>
		private static string GetChannelDataTypeString(string s)
		{
			switch (s.ToUpperInvariant())
			{
				case "BOOLEAN":
					return "Boolean";
				case "FLOAT":
					return "Float";
				case "INTEGER16":
					return "Integer";
				case "INTEGER32":
					return "Integer";
				case "UINT16":
					return "Integer";
				case "UINT32":
					return "Integer";
				default:
					return s;
			}
		}

		#endregion

		#region Method

		/// <summary>
		/// Raises ArrayIndex without changing it, so a bound spinner shows the stored index again,
		/// for example after a rejected 0.
		/// </summary>
		public void RevertIndexValue()
		{
			NotifyPropertyChanged<uint>(() => ArrayIndex);
		}
		#endregion
	}

}
