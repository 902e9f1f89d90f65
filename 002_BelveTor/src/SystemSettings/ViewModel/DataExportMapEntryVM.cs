using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// One row of the data export map editor: the entry at its place in the sensor's data export
    /// map, and the result picked for it in the row's popup.
    /// </summary>
    public class DataExportMapEntryVM : ViewModelBase
    {
        private readonly ISensorController _SensorController;
        private readonly int _Position;
        private MapEntry _BaseEntry;
        private ResultValue _CurrentResultValue;
        private bool _IsOpen;
        private List<DataExportNodesViewModel> _Nodes;

        public DataExportMapEntryVM(ISensorController sensorController, int position, MapEntry baseEntry)
        {
            _SensorController = sensorController;
            _Position = position;
            _BaseEntry = baseEntry;
            _CurrentResultValue = new ResultValue
            {
                ObjectId = baseEntry.ObjectID,
                ArrayIndex = baseEntry.ArrayIndex,
                Subfield = baseEntry.SubFieldType,
                DataType = baseEntry.DataType,
            };
        }

        /// <summary>Setting it (a result picked in the row's popup) writes the row's entry to the sensor.</summary>
        public ResultValue CurrentResultValue
        {
            get { return _CurrentResultValue; }
            set
            {
                _CurrentResultValue = value;
                DataValue result = CurrentResult;
                if (result != null)
                    _CurrentResultValue.DataType = result is AggregateDataValue
                        ? DataExportNodeViewModel.GetChannelDataType(result.DictionaryObject.TypeDefs[_CurrentResultValue.Subfield])
                        : DataExportNodeViewModel.GetChannelDataType(result.ObjectType.ToString());
                UpdateBaseEntry(true, false);
                NotifyPropertyChanged();
                NotifyPropertyChanged("CurrentResult");
            }
        }

        /// <summary>The sensor's value the row exports.</summary>
        public DataValue CurrentResult
        {
            get { return _SensorController.Sensor == null ? null : _SensorController.Sensor.GetDataValue((int)_CurrentResultValue.ObjectId); }
        }

        /// <summary>What the row can export: the inspection's values, the sensor-wide ones, and each tool's results.</summary>
        public List<DataExportNodesViewModel> Nodes
        {
            get
            {
                if (_Nodes == null && _SensorController.Sensor != null)
                {
                    _Nodes = new List<DataExportNodesViewModel> { new DataExportNodesViewModel(this, _SensorController, null, _CurrentResultValue, DataExportNodeType.Inspection) };
                    if (_SensorController.SupportsGlobalCRC)
                        _Nodes.Add(new DataExportNodesViewModel(this, _SensorController, null, _CurrentResultValue, DataExportNodeType.Global));
                    _Nodes.AddRange(_SensorController.Sensor.Inspection.Tools.Select(tool =>
                        new DataExportNodesViewModel(this, _SensorController, tool, _CurrentResultValue, DataExportNodeType.Tool)));
                }
                return _Nodes;
            }
        }

        /// <summary>The row's result picker popup is open.</summary>
        public bool IsOpen
        {
            get { return _IsOpen; }
            set { Set(ref _IsOpen, value); }
        }

        /// <summary>
        /// Takes the current result into the row's entry; updateMap also writes the entry into the
        /// sensor's data export map, notify tells the row's view the result changed.
        /// </summary>
        public void UpdateBaseEntry(bool updateMap, bool notify)
        {
            _BaseEntry = new MapEntry(_CurrentResultValue.DataType, _BaseEntry.StartLocation, _BaseEntry.ToolType, _BaseEntry.ToolName, _BaseEntry.SlotId,
                                      _CurrentResultValue.ObjectId, _CurrentResultValue.ArrayIndex, _CurrentResultValue.Subfield, _BaseEntry.EntryScope,
                                      _BaseEntry.SectionIndex, (uint)ChannelTypeHelper.GetRelevantTypeSize(_CurrentResultValue.DataType));
            if (updateMap)
                _SensorController.DataExportMap.UpdateEntry(_Position, _BaseEntry);
            if (notify)
                NotifyPropertyChanged("CurrentResultValue");
        }

        /// <summary>The label of the type a value of the kind goes out as; a string shows its length when given.</summary>
        public static string GetChannelDataTypeString(ObjectType type, int length)
        {
            switch (type)
            {
                case ObjectType.Boolean:
                case ObjectType.BooleanEvent:
                    return "Boolean";
                case ObjectType.Integer16:
                case ObjectType.Integer32:
                case ObjectType.Uint16:
                case ObjectType.Uint32:
                case ObjectType.Integer32List:
                    return "Integer";
                case ObjectType.String:
                    return length > 0 ? "String (" + length + ")" : "String";
            }
            return "Float";
        }
    }
}
