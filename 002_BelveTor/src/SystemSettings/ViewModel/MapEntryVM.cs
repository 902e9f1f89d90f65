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
        }

        public MapViewModel MapViewModel { get; private set; }
        public Location CurrentLocation { get; private set; }
        public Slot CurrentSlot { get; private set; }
        public int ToolType { get; private set; }
        public string CurrentToolName { get; private set; }
        public byte EntryScope { get; private set; }

        public ResultValue CurrentResultValue
        {
            get { return _CurrentResultValue; }
            set
            {
                _CurrentResultValue = value;
                NotifyPropertyChanged();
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
