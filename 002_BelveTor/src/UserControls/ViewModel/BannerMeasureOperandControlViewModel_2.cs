/*
 * Backs an editor for one measurement operand, which is either a constant list of floating-point
 * points or a result read from an upstream inspection tool. The constructor reads the stored
 * reference from the "ValueGeneric" layout data, builds the candidate tool list, resolves the
 * selected tool from the reference's tool id and then builds the operand rows. Choosing a tool or
 * an operand writes a new reference back through MeasureOperandValueViewModel_2. A PendingValue
 * change on the stored value runs the same resolve-and-rebuild path, so the picker, the rows and
 * the summary text follow the stored parameter. The nested Operand, ExpanderItem and
 * MeasurableTool classes turn live result values into "(x, y)" strings and raise change
 * notifications for binding, while the spin and set-index commands move a 1-based element index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft.Windows.Controls;
using BelveTor.Common.Extensions;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using BelveTor.Common;
using BelveTor.Converters;
using BelveTor.Model.Dictionary;
using log4net;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// Acts as its own sub view model when a tool is selected, and swaps in the constant float list
    /// editor when the stored input type is Constant.
    /// </summary>
    public class BannerMeasureOperandControlViewModel_2 : LayoutDataViewModel, ILanguageResource, IDisposable
    {
        private static ILog _log = LogManager.GetLogger(typeof(BannerMeasureOperandControlViewModel_2));
        /// <summary>
        /// Used only in the constructor, to reach the sensor dictionary for the MeasureInputTypes
        /// enumeration.
        /// </summary>
        private readonly SensorContext _sensorContext;
        /// <summary>
        /// Editor for the "Constant" layout data. It is shown as SubViewModel for the Constant
        /// input type, and its DataValue NumericID goes into the reference when the constant entry
        /// is chosen.
        /// </summary>
        private readonly FloatPointListValueViewModel _constFloatListVM;
        private readonly GenericReferenceValue _OperandValue;
        /// <summary>
        /// Looked up by "Constant", "Point" and "Ray". Its NumericIDs are the input type codes that
        /// are compared against the stored reference and written into it.
        /// </summary>
        private readonly EnumerationSet _MeasureInputTypes;

        /// <summary>
        /// Holds either _constFloatListVM or this instance, and is set only by SetSubViewModel.
        /// </summary>
        private ViewModelBase _subViewModel;
        private MeasureOperandValueViewModel_2 _measureOperandValueVM;
        /// <summary>
        /// SetSubViewModel clears and refills this same collection instance instead of replacing
        /// it, so bindings to it stay attached.
        /// </summary>
        private ObservableCollection<Operand> _operands;
        private Operand _selectedOperand;
        /// <summary>
        /// Filled once in the constructor, with the constant entry at position 0.
        /// </summary>
        private List<MeasurableTool> _possibleTools;
        private MeasurableTool _selectedTool;

        /// <summary>
        /// The order of these steps matters. GetPossibleTools must run before the tool lookup,
        /// which searches PossibleTools. _selectedTool is assigned directly, so the SelectedTool
        /// setter does not write a new reference during construction. SetSubViewModel then reads
        /// that selection.
        /// </summary>
        public BannerMeasureOperandControlViewModel_2(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
            _sensorContext = toolVm.SensorContext;
            _MeasureInputTypes = _sensorContext.InspectionNotifier.Sensor.Dictionary.GetEnumerationSet("MeasureInputTypes");
            // The cast throws if the "ValueGeneric" layout data does not hold a
            // GenericReferenceValue.
            _OperandValue = (GenericReferenceValue)((LayoutData)layoutDataAggregate["ValueGeneric"]).DataValue;
            _OperandValue.PropertyChanged += _OperandValue_PropertyChanged;
            _measureOperandValueVM = new MeasureOperandValueViewModel_2(_OperandValue);
            _constFloatListVM = new FloatPointListValueViewModel((LayoutData)layoutDataAggregate["Constant"]);
            _operands = new ObservableCollection<Operand>();

            GetPossibleTools();
            // The tool id stored in the existing reference picks the initial entry. If no entry
            // matches, the selection stays null and the summary shows the NA text.
            ushort toolId = _measureOperandValueVM.ParameterValue.ToolId;
            _selectedTool = GetOperandByToolId(toolId);

            SetSubViewModel();
            //selected item for summary string
            SetCustomSummaryValue();
        }

        /// <summary>
        /// Only PendingValue changes on the stored value matter here. The tool is resolved first
        /// because both SetCustomSummaryValue and SetSubViewModel read SelectedTool. Going through
        /// the property means a missing or unchanged match leaves both the selection and the
        /// reference as they are.
        /// </summary>
        private void _OperandValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is GenericReferenceValue && e.PropertyName == "PendingValue")
            {
                SelectedTool = GetOperandByToolId(_measureOperandValueVM.ParameterValue.ToolId); 
                SetCustomSummaryValue();
                SetSubViewModel();
                // SetSubViewModel may have selected a new operand, so its element index and
                // expander choice are synced from the operand value. Tool types without indexed
                // results get -1.
                if (_selectedOperand != null)
                {
                    _selectedOperand.SelectedElementIndex = GetSelectedElementIndex(SelectedTool.Tool);
                    _selectedOperand.SelectedSubFieldIndex = _measureOperandValueVM.SubFieldIndex;
                }
            }
        }

        /// <summary>
        /// Builds the picker list: first a constant entry that wraps the owning tool with no data
        /// value, then each upstream tool of a measurable type together with its initial result
        /// value.
        /// </summary>
        private void GetPossibleTools()
        {
            _possibleTools = new List<MeasurableTool>();

            //Add constant as first entry
            MeasurableTool constant = new MeasurableTool(ToolVM.Tool, null, true);
            // The constant entry carries the owning tool. Its InstanceLifeTimeID is therefore the
            // id written into the reference when Constant is chosen, and the one
            // GetOperandByToolId later maps back to this entry.
            _possibleTools.Add(constant);

            foreach (Tool tool in ToolVM.Tool.UpstreamToolList)
            {
                // Only these result-producing tool types can be measured.
                if (tool.ToolType.TextID == "Area" ||
                    tool.ToolType.TextID == "Match" ||
                    tool.ToolType.TextID == "Blob" ||
                    tool.ToolType.TextID == "Edge" ||
                    tool.ToolType.TextID == "Object" ||
                    tool.ToolType.TextID == "LocateEx" ||
                    tool.ToolType.TextID == "LineDetect" ||
                    tool.ToolType.TextID == "Measure" ||
                    tool.ToolType.TextID == "CircleDetect")
                {
                    MeasurableTool mtool = new MeasurableTool(tool, GetInitialReferencedValue(tool));
                    // Renaming a listed tool raises ToolName, which refreshes the summary through
                    // MeasurableTool_PropertyChanged.
                    mtool.PropertyChanged += MeasurableTool_PropertyChanged;
                    _possibleTools.Add(mtool);
                }
            }
        }

        private void MeasurableTool_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ToolName")
            {
                SetCustomSummaryValue();
            }
        }

        /// <summary>
        /// Returns the first entry with a matching tool id, or null. A reference holding the owning
        /// tool's id resolves to the constant entry, because that entry wraps the owning tool.
        /// </summary>
        private MeasurableTool GetOperandByToolId(ushort toolId)
        {
            return PossibleTools.FirstOrDefault(t => t.Tool.InstanceLifeTimeID == toolId);
        }

        /// <summary>
        /// Returns null when the id belongs to no upstream tool. GetInitialReferencedValue uses
        /// that null to return no value.
        /// </summary>
        private Tool GetReferencedToolByToolId(ushort toolId)
        {
            return ToolVM.Tool.UpstreamToolList.FirstOrDefault(t => t.InstanceLifeTimeID == toolId);
        }

        private void SetCustomSummaryValue()
        {
            // The cast requires SummaryVm to be a MeasureOperandValueViewModel_2; any other type
            // throws InvalidCastException.
            string value = SelectedTool != null ? SelectedTool.ToolName : LanguageConverter.ConvertTextKey(TextKey.NA);
            ((MeasureOperandValueViewModel_2)SummaryVm).CustomSummaryValue = value;
        }

        /// <summary>
        /// Only these five types index into a list of results, and they take the operand value's
        /// current element index. Every other type gets -1, which makes ShowIndex false so that
        /// SetIndex skips the row.
        /// </summary>
        private int GetSelectedElementIndex(Tool tool)
        {
            switch (tool.ToolType.TextID)
            {
                case "Area":
                case "Match":
                case "Blob":
                case "Edge":
                case "Object":
                    return _measureOperandValueVM.ElementIndex;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Only Blob tools get sub-field rows. Every other type returns null, which leaves
        /// Operand.Expandable false.
        /// </summary>
        private List<Operand.ExpanderItem> GetExpanderItems(Tool tool)
        {
            List<Operand.ExpanderItem> returnItems = null;

            Tool referencedTool = GetReferencedToolByToolId(tool.InstanceLifeTimeID);

            switch (tool.ToolType.TextID)
            {
                case "Blob":
                    {
                        // The five rows share one AreaResultValue and differ only in
                        // SubFieldIndex, 1 to 5. ExpanderItem.UpdateValue maps these to the
                        // centroid, the minimum and maximum radius centers and the two bounding
                        // box corners.
                        returnItems = new List<Operand.ExpanderItem>();
                        AreaResultValue areaResults = referencedTool.GetDataValue("Sensor.Inspection.Tools.Blob.Results.AreaBlobs") as AreaResultValue;

                        Operand.ExpanderItem centroid = new Operand.ExpanderItem(TextKey.STR_DAT_TASK_CENTROID, 1);
                        centroid.DataValue = areaResults;
                        returnItems.Add(centroid);

                        Operand.ExpanderItem minRadiusCenter = new Operand.ExpanderItem(TextKey.STR_DAT_TASK_MIN_RADIUS_CENTER, 2);
                        minRadiusCenter.DataValue = areaResults;
                        returnItems.Add(minRadiusCenter);

                        Operand.ExpanderItem maxRadiusCenter = new Operand.ExpanderItem(TextKey.STR_DAT_TASK_MAX_RADIUS_CENTER, 3);
                        maxRadiusCenter.DataValue = areaResults;
                        returnItems.Add(maxRadiusCenter);

                        Operand.ExpanderItem boundingBoxTopLeft = new Operand.ExpanderItem(TextKey.STR_DAT_TASK_BOUNDING_BOX_TOP_LEFT, 4);
                        boundingBoxTopLeft.DataValue = areaResults;
                        returnItems.Add(boundingBoxTopLeft);

                        Operand.ExpanderItem boundingBoxBottomRight = new Operand.ExpanderItem(TextKey.STR_DAT_TASK_BOUNDING_BOX_BOTTOM_RIGHT, 5);
                        boundingBoxBottomRight.DataValue = areaResults;
                        returnItems.Add(boundingBoxBottomRight);
                        break;
                    }
            }

            return returnItems;
        }

        /// <summary>
        /// Maps a tool type to the path of the result value that an operand reads by default.
        /// Returns null for tools that are not upstream of the owning tool, and for types without a
        /// case.
        /// </summary>
        private DataValue GetInitialReferencedValue(Tool tool)
        {
            DataValue referencedValue = null;

            Tool referencedTool = GetReferencedToolByToolId(tool.InstanceLifeTimeID);
            if (referencedTool == null)
                return null;

            // Types without a case yield null.
            switch (tool.ToolType.TextID)
            {
                case "Area":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.Area.Results.Area.Blobs");
                    break;
                case "Object":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.Object.Results.Objects");
                    break;
                case "Edge":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.Edge.Results.Edges");
                    break;
                case "Match":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.Match.Results.Matches");
                    break;
                case "Measure":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.Measure.Results.MeasuredResult");
                    break;
                case "Blob":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.Blob.Results.AreaBlobs");
                    break;
                case "LineDetect":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.Midpoint");
                    break;
                case "LocateEx":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.LocateEx.Results.Edges");
                    break;
                case "CircleDetect":
                    referencedValue = referencedTool.GetDataValue("Sensor.Inspection.Tools.CircleDetect.Results.Center");
                    break;
            }

            return referencedValue;
        }

        /// <summary>
        /// Maps the spin direction to SetIndex; any other direction does nothing.
        /// </summary>
        private void UpdateSelectedIndex(SpinEventArgs e)
        {
            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    SetIndex(true);
                    break;

                case SpinDirection.Decrease:
                    SetIndex(false);
                    break;
            }

        }

        /// <summary>
        /// Changes the element index on the operand value and on every row whose ShowIndex is true.
        /// Increasing has no upper bound here.
        /// </summary>
        private void SetIndex(bool increment)
        {
            for (int i = 0; i < Operands.Count; i++)
            {
                if (Operands[i].ShowIndex)
                {
                    if (increment)
                    {
                        _measureOperandValueVM.ElementIndex++;
                        Operands[i].SelectedElementIndex++;
                    }
                    else
                    {
                        // The index never goes below 1. With ElementIndex 1, 1 - 1 = 0 is below 1,
                        // so the method returns and skips any later rows as well.
                        if (_measureOperandValueVM.ElementIndex - 1 < 1)
                            return;

                        _measureOperandValueVM.ElementIndex--;
                        Operands[i].SelectedElementIndex--;
                    }
                }
            }
        }

        /// <summary>
        /// Path for typed index input. The parameter's string form must parse as an integer of at
        /// least 1, otherwise nothing changes: "3" sets index 3, while "0" or "abc" are ignored.
        /// The value goes to the first row, which is the only row for indexed tool types.
        /// </summary>
        private void SetElementIndex(object param)
        {
            int index;
            if (Int32.TryParse(param.ToString(), out index))
            {
                if (index >= 1)
                {
                    _measureOperandValueVM.ElementIndex = index;
                    Operands[0].SelectedElementIndex = index;
                }
            }
        }

        /// <summary>
        /// Chooses what the operand area shows from the reference's OptionalDataType. The Constant
        /// type gets the constant editor; any other type gets this view model with freshly built
        /// rows for the selected tool.
        /// </summary>
        private void SetSubViewModel()
        {
            GenericReferenceListVciNode operandValue = _measureOperandValueVM.ParameterValue;

            if (operandValue.OptionalDataType == _MeasureInputTypes["Constant"].NumericID)
            {
                SubViewModel = _constFloatListVM;
                NotifyPropertyChanged(() => SubViewModel);
                // The SelectedOperand setter raises no notification when the new value is null.
                SelectedOperand = null;
            }
            else
            {   
                // Handlers are detached before clearing, so discarded rows no longer push
                // sub-field changes into the operand value.
                foreach (Operand operand in Operands)
                {
                    operand.PropertyChanged -= Operand_PropertyChanged;
                }
                Operands.Clear();

                ushort toolId = operandValue.ToolId;
                MeasurableTool toolToSelect = SelectedTool;

                // With no resolved tool, the list stays empty.
                if (toolToSelect != null)
                {
                    if (toolToSelect.Tool.ToolType.TextID == "Measure")
                    {
                        // Both Measure rows read the same measured result and differ only in input
                        // type. The initializer replaces the TextKey copied from the data value,
                        // and the second row's label follows the tool's operation type through
                        // TextValue.
                        Operand op1 = new Operand(toolId, GetInitialReferencedValue(toolToSelect.Tool), _MeasureInputTypes["Ray"].NumericID) { TextKey = TextKey.STR_DAT_TASK_RAY1 };
                        Operands.Add(op1);
                        Operand op2 = new Operand(toolId, GetInitialReferencedValue(toolToSelect.Tool), _MeasureInputTypes["Point"].NumericID) { TextValue = toolToSelect.Tool.GetDataValue("Sensor.Inspection.Tools.Measure.Inputs.OperationType") };
                        Operands.Add(op2);
                        // Measure rows share one data value and NumericID, so they are told apart
                        // by input type.
                        SelectedOperand = Operands.FirstOrDefault(o => operandValue.OptionalDataType == o.InputType);
                    }
                    else if (toolToSelect.Tool.ToolType.TextID == "LineDetect")
                    {
                        // Each LineDetect row reads its own result value, so the row is chosen by
                        // the data value NumericID stored in the reference. The ray is added last
                        // although it is built first.
                        Operand ray = new Operand(toolId, toolToSelect.Tool.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.MeasuredResult"), _MeasureInputTypes["Ray"].NumericID) { TextKey = TextKey.STR_DAT_TASK_RAY1 };
                        Operand midpoint = new Operand(toolId, toolToSelect.Tool.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.Midpoint"), _MeasureInputTypes["Point"].NumericID);
                        Operand start = new Operand(toolId, toolToSelect.Tool.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.StartPoint"), _MeasureInputTypes["Point"].NumericID);
                        Operand end = new Operand(toolId, toolToSelect.Tool.GetDataValue("Sensor.Inspection.Tools.LineDetect.Results.EndPoint"), _MeasureInputTypes["Point"].NumericID);
                        Operands.Add(midpoint);
                        Operands.Add(start);
                        Operands.Add(end);
                        Operands.Add(ray);

                        SelectOperandByNumericID(operandValue.OperandNumericId);
                    }
                    else
                    {
                        // Initializer order matters. ExpanderItems must be set before
                        // SelectedElementIndex so that the index reaches each item's ArrayIndex,
                        // and before SelectedSubFieldIndex, which looks the item up in that list.
                        Operand operand = new Operand(toolId, GetInitialReferencedValue(toolToSelect.Tool), _MeasureInputTypes["Point"].NumericID)
                        {
                            ExpanderItems = GetExpanderItems(toolToSelect.Tool),
                            SelectedElementIndex = GetSelectedElementIndex(toolToSelect.Tool),
                            SelectedSubFieldIndex = _measureOperandValueVM.SubFieldIndex
                        };
                        Operands.Add(operand);
                        SelectOperandByNumericID(operandValue.OperandNumericId);
                    }
                }

                // Subscribing only after the list is complete means the SelectedExpanderItem set
                // in the initializer does not write back to the operand value.
                foreach (Operand operand in Operands)
                {
                    operand.PropertyChanged += Operand_PropertyChanged;
                }

                SubViewModel = this;
                NotifyPropertyChanged(() => SubViewModel);
            }
        }

        /// <summary>
        /// Rows without a data value are skipped, and no match sets the selection to null.
        /// </summary>
        private void SelectOperandByNumericID(int numericID)
        {
            SelectedOperand = Operands.FirstOrDefault(o => o.DataValue != null && numericID == o.DataValue.NumericID);
        }

        /// <summary>
        /// Copies the chosen expander row's sub-field index into the operand value; other row
        /// properties are ignored here.
        /// </summary>
        private void Operand_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is Operand)
            {
                Operand operand = sender as Operand;
                if (e.PropertyName == "SelectedExpanderItem")
                {
                    _measureOperandValueVM.SubFieldIndex = operand.SelectedExpanderItem.SubFieldIndex;
                }
            }
        }

        #region public properties

        public GenericReferenceValue OperandValue { get { return _OperandValue; } }

        public ObservableCollection<Operand> Operands
        {
            get { return _operands; }
            set
            {
                if (_operands != value)
                {
                    _operands = value;
                    NotifyPropertyChanged("Operands");
                }
            }
        }

        /// <summary>
        /// Only Measure and LineDetect selections are written into the reference, as the row's data
        /// value NumericID plus its input type, because those tools offer several rows. For
        /// single-row tools, SelectedTool already stored the same initial result. A null selection
        /// raises no notification.
        /// </summary>
        public Operand SelectedOperand
        {
            get { return _selectedOperand; }
            set
            {
                if (value == _selectedOperand)
                    return;
                _selectedOperand = value;
                if (_selectedOperand != null)
                {
                    //update parameters for non data values
                    if (_selectedTool.Tool.ToolTypeString == "Measure" || _selectedTool.Tool.ToolTypeString == "LineDetect")
                    {
                        _measureOperandValueVM.UpdateParameterValue(_selectedOperand.DataValue.NumericID, _selectedOperand.InputType);
                    }
                    NotifyPropertyChanged("SelectedOperand");
                }
            }
        }

        /// <summary>
        /// The private setter means only SetSubViewModel switches between the constant editor and
        /// this instance.
        /// </summary>
        public ViewModelBase SubViewModel
        {
            get { return _subViewModel; }
            private set { Set(() => SubViewModel, ref _subViewModel, value); }
        }

        public MeasureOperandValueViewModel_2 MeasureOperandValueVM
        {
            get { return _measureOperandValueVM; }
            set
            {
                if (_measureOperandValueVM != value)
                {
                    _measureOperandValueVM = value;
                    NotifyPropertyChanged("MeasureOperandValueVM");
                }
            }
        }

        /// <summary>
        /// Built once in the constructor and not changed afterwards.
        /// </summary>
        public List<MeasurableTool> PossibleTools
        {
            get { return _possibleTools; }
        }

        /// <summary>
        /// Null and unchanged values are ignored. Any other choice replaces the stored reference
        /// with a new node. The constant entry points at the constant float list's NumericID with
        /// the Constant input type. A tool entry points at the tool's initial result with the Point
        /// input type, so an earlier Ray choice is not carried over.
        /// </summary>
        public MeasurableTool SelectedTool
        {
            get { return _selectedTool; }
            set
            {
                if (value == null)
                    return;
                if (value == _selectedTool)
                    return;
                _selectedTool = value;
                GenericReferenceListVciNode parameterValue;
                if (value.IsConstant)
                {
                    parameterValue = new GenericReferenceListVciNode(0xAu, value.Tool.InstanceLifeTimeID, _constFloatListVM.DataValue.NumericID, _MeasureInputTypes["Constant"].NumericID);
                }
                else
                {
                    int numericId = value.DataValue.NumericID;
                    parameterValue = new GenericReferenceListVciNode(0xBu, value.Tool.InstanceLifeTimeID, numericId, _MeasureInputTypes["Point"].NumericID);
                }

                // Assigning ParameterValue stores the new reference through the operand value view
                // model.
                _measureOperandValueVM.ParameterValue = parameterValue;

                NotifyPropertyChanged("SelectedTool");
            }
        }

        public string TextKeyName { get { return LayoutData.LayoutItem.TextKeyName; } }
        public string TextFallbackValue { get { return LayoutData.LayoutItem.TextFallbackValue; } }

        #endregion public properties

        #region Commands

        /// <summary>
        /// A new command is created on each read, and it can run only while the operand's parameter
        /// is not locked.
        /// </summary>
        public DelegateCommand<SpinEventArgs> SpinCommand
        {
            get
            {
                return new DelegateCommand<SpinEventArgs>(
                    (param) => UpdateSelectedIndex(param),
                    (param) => !_measureOperandValueVM.Parameter.IsLocked);
            }
        }

        /// <summary>
        /// Unlike SpinCommand, this command has no lock check.
        /// </summary>
        public DelegateCommand<object> SetIndexCommand
        {
            get
            {
                return new DelegateCommand<object>(
                    param => SetElementIndex(param));
            }
        }

        #endregion Commands

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the handler from the stored operand value so the value no longer holds or
        /// rebuilds this view model, then drops the operand value view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _OperandValue.PropertyChanged -= _OperandValue_PropertyChanged;
                if (_measureOperandValueVM != null)
                {
                    _measureOperandValueVM = null;
                }
            }
        }

        #endregion

        #region nested classes

        /// <summary>
        /// One selectable result row. It holds a tool id, the result value it reads and an input
        /// type code, and keeps a formatted "(x, y)" string in Value that refreshes whenever that
        /// result raises PropertyChanged.
        /// </summary>
        public class Operand : ViewModelBase
        {
            private ushort _toolId;
            private TextKey _textKey;
            private bool _expanded;
            private ExpanderItem _selectedExpanderItem;
            private List<ExpanderItem> _expanderItems;
            /// <summary>
            /// Stays empty until the data value first raises PropertyChanged.
            /// </summary>
            private string _value = string.Empty;
            /// <summary>
            /// -1 means the row has no element index; ShowIndex is true only at 0 or above.
            /// </summary>
            private int _selectedElementIndex = -1;
            private int _inputType;
            private DataValue _dataValue;
            private DataValue _textValue;

            /// <summary>
            /// The DataValue setter subscribes to the value and copies its TextKey, so a TextKey
            /// given in an object initializer afterwards overrides it.
            /// </summary>
            public Operand(ushort toolId, DataValue dataValue, int inputType)
            {
                ToolId = toolId;
                DataValue = dataValue;
                InputType = inputType;
            }

            /// <summary>
            /// Recomputes Value from the current result on any property change of the data value.
            /// Area results are left blank, because for Blob tools their points are shown by the
            /// expander rows, and rows with input type 10 are blanked too.
            /// </summary>
            private void DataValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (_dataValue is AreaResultValue || _inputType == 10)
                {
                    Value = string.Empty;
                    return;
                }

                XYPoint xyPoint = null;

                if (_dataValue is ObjectListValue)
                {
                    ObjectListValue tmpObjectListValue = _dataValue as ObjectListValue;
                    // SelectedElementIndex is 1-based. With three objects and index 3, the check 3
                    // >= 3 passes and element [2] is read. Index 4 fails the check, and Value
                    // becomes "- -".
                    if (tmpObjectListValue.ActualValue.Count >= SelectedElementIndex)
                        xyPoint = new XYPoint(tmpObjectListValue.ActualValue[SelectedElementIndex - 1].locationXInImageCoordinate,
                                              tmpObjectListValue.ActualValue[SelectedElementIndex - 1].locationYInImageCoordinate);
                }
                else if (_dataValue is MatchPointListValue)
                {
                    MatchPointListValue tmpMatchPoints = _dataValue as MatchPointListValue;
                    if (tmpMatchPoints.ActualValue.Count >= SelectedElementIndex)
                        xyPoint = tmpMatchPoints.ActualValue[SelectedElementIndex - 1].Center;
                }
                else if (_dataValue is EdgeListValue)
                {
                    EdgeListValue tmpEdgeList = _dataValue as EdgeListValue;

                    // Edge lists from CircleDetect, LocateEx or LineDetect results always read the
                    // first entry; other edge lists use the selected element index.
                    int si = _dataValue.TextID.Contains("CircleDetect") || _dataValue.TextID.Contains("LocateEx") || _dataValue.TextID.Contains("LineDetect") ? 1 : SelectedElementIndex;

                    if (tmpEdgeList.ActualValue.Count >= si)
                    {
                        xyPoint = new XYPoint(tmpEdgeList.ActualValue[si - 1].locationInImageCoordsX,
                                              tmpEdgeList.ActualValue[si - 1].locationInImageCoordsY);
                    }
                }
                else if (_dataValue is MeasureResultValue)
                {
                    MeasureResultValue tmpMeasureResult = _dataValue as MeasureResultValue;
                    xyPoint = new XYPoint(tmpMeasureResult.ActualValue.ResultPoint.X,
                                          tmpMeasureResult.ActualValue.ResultPoint.Y);
                }
                else if (_dataValue is FloatPointListValue)
                {
                    FloatPointListValue tmpFloatPointListValue = _dataValue as FloatPointListValue;
                    // An empty point list gives "- -", and the final else below sets the same text
                    // again because no point was found.
                    if(tmpFloatPointListValue.ActualValue.Count >= 1)
                        xyPoint = new XYPoint(tmpFloatPointListValue.ActualValue[0].X,
                                          tmpFloatPointListValue.ActualValue[0].Y);
                    else
                    {
                        Value = "- -";
                    }
                }

                // Both coordinates use the calibration's decimal digit count with no group
                // separators. Result types not handled above, and indexes out of range, end as "-
                // -".
                if (xyPoint != null)
                {
                    int decimalDigits = _dataValue.CalibrationSettings.PrecisionDecimalDigits;
                    Value = string.Format("({0}, {1})", xyPoint.X.ToStringForDisplay(GroupSeparator.None, decimalDigits),
                                                        xyPoint.Y.ToStringForDisplay(GroupSeparator.None, decimalDigits));
                }
                else
                    Value = "- -";
            }

            /// <summary>
            /// Keeps the label in step when the linked operation type's pending value changes.
            /// </summary>
            private void TextValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if(e.PropertyName == "PendingValue")
                {
                    UpdateTextKey((DataValue)sender);
                }
            }

            /// <summary>
            /// Only the Measure operation type enumeration affects the label. Code 1 gives line
            /// segment; 2, 3 and 5 to 9 give ray; 4 or any other code gives line. All other values
            /// leave the TextKey as it is.
            /// </summary>
            private void UpdateTextKey(DataValue dataValue)
            {
                if (dataValue is EnumerationValue)
                {
                    EnumerationValue tmpEnumValue = dataValue as EnumerationValue;
                    if (tmpEnumValue.DictionaryObject.TextID == "Sensor.Inspection.Tools.Measure.Inputs.OperationType")
                    {
                        switch (tmpEnumValue.PendingValue.NumericID)
                        {
                            case 1:
                                TextKey = TextKey.STR_DAT_TASK_LINE_SEGMENT;
                                break;
                            case 2:
                            case 3:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                TextKey = TextKey.STR_DAT_TASK_RAY;
                                break;
                            case 4:
                                TextKey = TextKey.STR_DAT_TASK_LINE;
                                break;
                            default:
                                TextKey = TextKey.STR_DAT_TASK_LINE;
                                break;
                        }
                    }
                }
                
            }

            /// <summary>
            /// Raises no notification; SetSubViewModel sets it only in the initializer, before the
            /// row joins Operands. Expandable is true whenever it is non-null.
            /// </summary>
            public List<ExpanderItem> ExpanderItems
            {
                get { return _expanderItems; }
                set
                {
                    if (_expanderItems != value)
                    {
                        _expanderItems = value;
                    }
                }
            }

            /// <summary>
            /// Null is ignored, so a sub-field index that matches no item keeps the previous
            /// selection. A real change raises the event that Operand_PropertyChanged copies into
            /// the operand value.
            /// </summary>
            public ExpanderItem SelectedExpanderItem
            {
                get { return _selectedExpanderItem; }
                private set
                {
                    if (_selectedExpanderItem != value && value != null)
                    {
                        _selectedExpanderItem = value;
                        NotifyPropertyChanged("SelectedExpanderItem");
                    }
                }
            }

            /// <summary>
            /// Moves the change subscription from the old value to the new one, so only the current
            /// result refreshes Value.
            /// </summary>
            public DataValue DataValue
            {
                get { return _dataValue; }
                private set 
                {
                    if (_dataValue != null)
                    {
                        _dataValue.PropertyChanged -= DataValue_PropertyChanged;
                    }
                    _dataValue = value;
                    if (_dataValue != null)
                    {
                        _dataValue.PropertyChanged += DataValue_PropertyChanged;
                        _textKey = _dataValue.TextKey;
                    }
                }
            }

            public TextKey TextKey
            {
                get { return _textKey; }
                set 
                { 
                    if(_textKey != value)
                    {
                        _textKey = value;
                        NotifyPropertyChanged("TextKey");
                    }
                }
            }

            /// <summary>
            /// Replacing the value unsubscribes the old one. A new value sets the label at once
            /// through UpdateTextKey and then follows its PendingValue changes.
            /// </summary>
            public DataValue TextValue
            {
                get { return _textValue; }
                set 
                {
                    if(_textValue != null)
                    {
                        _textValue.PropertyChanged -= TextValue_PropertyChanged;
                    }
                    _textValue = value;
                    if(_textValue != null)
                    {
                        UpdateTextKey(_textValue);
                        _textValue.PropertyChanged += TextValue_PropertyChanged;
                    }
                }
            }

            /// <summary>
            /// A change pushes the index into every expander item's ArrayIndex, which recomputes
            /// that item's text. The row's own Value waits for the next data change.
            /// </summary>
            public int SelectedElementIndex
            {
                get { return _selectedElementIndex; }
                set
                {
                    if (_selectedElementIndex != value)
                    {
                        _selectedElementIndex = value;
                        if (ExpanderItems != null)
                        {
                            foreach (ExpanderItem item in ExpanderItems)
                            {
                                item.ArrayIndex = _selectedElementIndex;
                            }
                        }
                        NotifyPropertyChanged("SelectedElementIndex");
                    }
                }
            }

            /// <summary>
            /// Write-only. It selects the expander item with that sub-field index and does nothing
            /// when the row has no expander items.
            /// </summary>
            public int SelectedSubFieldIndex
            {
                set
                {
                    if (ExpanderItems != null)
                    {
                        SelectedExpanderItem = ExpanderItems.FirstOrDefault(p => p.SubFieldIndex == value);
                    }
                }
            }

            public bool ShowIndex { get { return _selectedElementIndex >= 0; } }
            public string Value
            {
                get { return _value; }
                private set
                {
                    if (_value != value)
                    {
                        _value = value;
                        NotifyPropertyChanged("Value");
                    }
                }
            }
            public ushort ToolId
            {
                get { return _toolId; }
                private set
                {
                    if (_toolId != value)
                    {
                        _toolId = value;
                        NotifyPropertyChanged(() => ToolId);
                    }
                }
            }

            public bool Expandable { get { return _expanderItems != null; } }
            public bool Expanded { get { return _expanded; } set { Set(() => Expanded, ref _expanded, value); } }
            /// <summary>
            /// Holds one of the input type codes from the MeasureInputTypes enumeration. It is
            /// fixed at construction and raises no change event.
            /// </summary>
            public int InputType
            {
                get { return _inputType; }
                private set
                {
                    if (_inputType != value)
                    {
                        _inputType = value;
                    }
                }
            }

            /// <summary>
            /// One sub-field row of a Blob operand: it shows one point of the AreaResultValue
            /// element at ArrayIndex, chosen by SubFieldIndex.
            /// </summary>
            public class ExpanderItem : ViewModelBase
            {
                private string _Text;
                private string _Value;
                private int _ArrayIndex;
                private int _SubFieldIndex;
                private DataValue _DataValue;

                public ExpanderItem(TextKey nameTextKey, int fieldIndex)
                {
                    Text = LanguageConverter.ConvertTextKey(nameTextKey);
                    SubFieldIndex = fieldIndex;
                }

                private void DataValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    UpdateValue();
                }

                /// <summary>
                /// ArrayIndex is 1-based. ArrayIndex 2 with SubFieldIndex 3 reads element [1] and
                /// shows its maximum radius center, but only if that element has statistics;
                /// otherwise Value is "- -". Sub-field 1, the centroid, needs no statistics, and a
                /// sub-field outside 1 to 5 throws.
                /// </summary>
                private void UpdateValue()
                {
                    XYPoint value = null;

                    if (_DataValue is AreaResultValue)
                    {
                        AreaResultValue tmpAreaResults = _DataValue as AreaResultValue;
                        if (tmpAreaResults.ActualValue.Count >= ArrayIndex)
                        {
                            int actualArrayIndex = ArrayIndex - 1;
                            switch (SubFieldIndex)
                            {
                                case 1:
                                    value = tmpAreaResults.ActualValue[actualArrayIndex].Centroid;
                                    break;
                                case 2:
                                    if (tmpAreaResults.ActualValue[actualArrayIndex].HasStatistics)
                                        value = tmpAreaResults.ActualValue[actualArrayIndex].MinimumRadiusCenter;
                                    break;
                                case 3:
                                    if (tmpAreaResults.ActualValue[actualArrayIndex].HasStatistics)
                                        value = tmpAreaResults.ActualValue[actualArrayIndex].MaximumRadiusCenter;
                                    break;
                                case 4:
                                    if (tmpAreaResults.ActualValue[actualArrayIndex].HasStatistics)
                                        value = tmpAreaResults.ActualValue[actualArrayIndex].BoundingBoxTopLeft;
                                    break;
                                case 5:
                                    if (tmpAreaResults.ActualValue[actualArrayIndex].HasStatistics)
                                        value = tmpAreaResults.ActualValue[actualArrayIndex].BoundingBoxBottomRight;
                                    break;
                                default:
                                    throw new Exception("MeasureTool: Wrong Field Index");
                            }
                        }
                    }

                    if (value != null)
                    {
                        int decimalDigits = _DataValue.CalibrationSettings.PrecisionDecimalDigits;
                        Value = string.Format("({0}, {1})", value.X.ToStringForDisplay(GroupSeparator.None, decimalDigits),
                            value.Y.ToStringForDisplay(GroupSeparator.None, decimalDigits));
                    }
                    else
                        Value = "- -";
                }

                public string Text
                {
                    get { return _Text; }
                    set
                    {
                        if (_Text != value)
                        {
                            _Text = value;
                            NotifyPropertyChanged("Text");
                        }
                    }
                }

                public string Value
                {
                    get { return _Value; }
                    set
                    {
                        if (_Value != value)
                        {
                            _Value = value;
                            NotifyPropertyChanged("Value");
                        }
                    }
                }

                /// <summary>
                /// UpdateValue runs before the notification, so bindings read the new point text.
                /// </summary>
                public int ArrayIndex
                {
                    get { return _ArrayIndex; }
                    set
                    {
                        if (_ArrayIndex != value)
                        {
                            _ArrayIndex = value;
                            UpdateValue();
                            NotifyPropertyChanged("ArrayIndex");
                        }
                    }
                }

                public int SubFieldIndex
                {
                    get { return _SubFieldIndex; }
                    set
                    {
                        if (_SubFieldIndex != value)
                        {
                            _SubFieldIndex = value;
                            NotifyPropertyChanged("SubFieldIndex");
                        }
                    }
                }

                /// <summary>
                /// Replacing the value moves the subscription but does not recompute Value; that
                /// happens on the next data change or ArrayIndex change.
                /// </summary>
                public DataValue DataValue
                {
                    get { return _DataValue; }
                    set
                    {
                        if (_DataValue != null)
                        {
                            _DataValue.PropertyChanged -= DataValue_PropertyChanged;
                        }
                        _DataValue = value;
                        _DataValue.PropertyChanged += DataValue_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// One picker entry: either the constant choice or an upstream tool together with its
        /// default result value.
        /// </summary>
        public class MeasurableTool : ViewModelBase
        {
            private Tool _Tool;
            private bool _IsConstant;
            private DataValue _DataValue;

            public MeasurableTool(Tool tool, DataValue dataValue, bool isConstant = false)
            {
                _Tool = tool;
                _DataValue = dataValue;
                _IsConstant = isConstant;
                // This subscription lets renames of the tool reach the picker and the summary as
                // ToolName changes.
                _Tool.ToolNameValue.PropertyChanged += ToolNameValue_PropertyChanged;
            }

            public Tool Tool { get { return _Tool; } }
            public bool IsConstant { get { return _IsConstant; } }
            public DataValue DataValue { get { return _DataValue; } }
            /// <summary>
            /// The constant entry shows a translated floating-point label instead of the owning
            /// tool's name.
            /// </summary>
            public string ToolName
            {
                get 
                {
                    if (_IsConstant)
                        return LanguageConverter.ConvertTextKey(TextKey.STR_DAT_TASK_FLOATING_POINT);
                    else
                        return _Tool.ToolNameValue.ActualValue; 
                }
            }

            /// <summary>
            /// Only ActualValue changes of the name value are forwarded as ToolName.
            /// </summary>
            private void ToolNameValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "ActualValue")
                {
                    NotifyPropertyChanged("ToolName");
                }
            }
        }

        #endregion nested classes
    }
}
