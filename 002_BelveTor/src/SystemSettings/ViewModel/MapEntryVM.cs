using System.Linq;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// One row of the flex map editor: a place in the map, the tool and inspection slot it takes
    /// its result from, and the result picked for it in the row's popup.
    /// </summary>
    public class MapEntryVM : ViewModelBase
    {
        /// <summary>Where the row starts in the map's output block.</summary>
        public class Location
        {
            public uint Start { get; set; }
        }

        /// <summary>The inspection slot the row takes its result from, with the slot's flag.</summary>
        public class Slot
        {
            public ushort Id { get; set; }
            public byte Flag { get; set; }
        }

        private ResultValue _CurrentResultValue;
        private bool _IsOpen;

        public MapEntryVM(MapViewModel mapViewModel, Location location, Slot slot, int toolType, string toolName, byte entryScope, ResultValue resultValue)
        {
            MapViewModel = mapViewModel;
            CurrentLocation = location;
            CurrentSlot = slot;
            ToolType = toolType;
            CurrentToolName = toolName;
            EntryScope = entryScope;
            _CurrentResultValue = resultValue;
            var tool = mapViewModel.FindTool(toolType, toolName);
            if (tool != null)
            {
                CurrentToolName = tool.ToolNameValue.ActualValue;
                ToolNodes = new ToolNodesViewModel(this, mapViewModel.SensorController, tool, resultValue);
            }
        }

        public MapViewModel MapViewModel { get; private set; }
        public Location CurrentLocation { get; private set; }
        public Slot CurrentSlot { get; private set; }
        public int ToolType { get; private set; }
        public string CurrentToolName { get; private set; }
        public byte EntryScope { get; private set; }

        /// <summary>The results of the row's tool to pick from; null when the inspection has no such tool.</summary>
        public ToolNodesViewModel ToolNodes { get; private set; }

        /// <summary>The value the row sends: one of its tool's results, or else the sensor's value of that id.</summary>
        public DataValue CurrentResult
        {
            get
            {
                var sensor = MapViewModel.SensorController.Sensor;
                return (ToolNodes == null ? null : ToolNodes.Tool.Results.FirstOrDefault(v => v.NumericID == _CurrentResultValue.ObjectId))
                       ?? (sensor == null ? null : sensor.GetDataValue((int)_CurrentResultValue.ObjectId));
            }
        }

        public ResultValue CurrentResultValue
        {
            get { return _CurrentResultValue; }
            set
            {
                _CurrentResultValue = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("CurrentResult");
            }
        }

        /// <summary>The row's result picker popup is open.</summary>
        public bool IsOpen
        {
            get { return _IsOpen; }
            set { Set(ref _IsOpen, value); }
        }
    }
}
