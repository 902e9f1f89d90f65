using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Inspections;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The industrial protocol flex map as the settings screen shows it: one row per entry of the
    /// edited section, and rows added for a tool of the inspection, which join the map when their
    /// result is picked.
    /// </summary>
    public class MapViewModel : ViewModelBase
    {
        private readonly ISensorController _SensorController;
        private bool _HasMapGaps;
        private Tool _SelectedTool;
        private IndustrialEthernetMap _WatchedMap;
        private readonly List<MapEntryVM> _AddedRows = new List<MapEntryVM>();

        public MapViewModel(ISensorController sensorController, IEventAggregator aggregator)
        {
            _SensorController = sensorController;
            Entries = new ObservableCollection<MapEntryVM>();
            AddEntryCommand = new DelegateCommand(OnAddEntry, () => SelectedTool != null);
            var session = sensorController as INotifyPropertyChanged;
            if (session != null)
                session.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Session_PropertyChanged(e));
            WatchMap();
            LoadEntries();
        }

        public ISensorController SensorController
        {
            get { return _SensorController; }
        }

        /// <summary>The rows of the edited section, by their place in the map.</summary>
        public ObservableCollection<MapEntryVM> Entries { get; private set; }

        /// <summary>The tools of the inspection a new row can take its result from.</summary>
        public IEnumerable<Tool> Tools
        {
            get { return _SensorController.Sensor == null ? Enumerable.Empty<Tool>() : _SensorController.Sensor.Inspection.Tools; }
        }

        public Tool SelectedTool
        {
            get { return _SelectedTool; }
            set
            {
                Set(ref _SelectedTool, value);
                AddEntryCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Adds a row for the selected tool after the last one, with its result picker open.</summary>
        public DelegateCommand AddEntryCommand { get; private set; }

        /// <summary>The edited section has free room between entries from the last updated entry on.</summary>
        public bool HasMapGaps
        {
            get { return _HasMapGaps; }
        }

        /// <summary>
        /// After the entry at startLocation changed (and maybe its size), looks for free room
        /// between it and the entries after it in the edited section.
        /// </summary>
        public void CheckMapGapsAfterEntryUpdate(int startLocation)
        {
            var map = _SensorController.IndustrialEthernetMap;
            var entries = map.FlexMapEntries.Where(e => e.SectionIndex == map.GetSectionIndexValue() && e.StartLocation >= startLocation)
                .OrderBy(e => e.StartLocation).ToList();
            bool gaps = entries.Skip(1).Zip(entries, (next, previous) => next.StartLocation > previous.EndLocation).Any(g => g);
            Set(ref _HasMapGaps, gaps, "HasMapGaps");
        }

        /// <summary>The tool a row takes its result from: the one of its name, else the first of its type.</summary>
        public Tool FindTool(int toolType, string toolName)
        {
            return Tools.FirstOrDefault(t => toolName != null && t.ToolNameValue != null && t.ToolNameValue.ActualValue == toolName)
                   ?? Tools.FirstOrDefault(t => t.ToolTypeInt == toolType);
        }

        private void Session_PropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IndustrialEthernetMap")
            {
                ViewModelBase.Invoke(() =>
                {
                    WatchMap();
                    LoadEntries();
                });
            }
        }

        /// <summary>The session keeps one map while it runs and makes a new one for the next session.</summary>
        private void WatchMap()
        {
            if (_SensorController.IndustrialEthernetMap != null && _SensorController.IndustrialEthernetMap != _WatchedMap)
            {
                _WatchedMap = _SensorController.IndustrialEthernetMap;
                _WatchedMap.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Map_PropertyChanged(s, e));
            }
        }

        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MapEntries" && sender == _SensorController.IndustrialEthernetMap)
                ViewModelBase.Invoke(LoadEntries);
        }

        /// <summary>Rows of the map's entries, and the added rows whose result is not picked yet.</summary>
        private void LoadEntries()
        {
            var map = _SensorController.IndustrialEthernetMap;
            _AddedRows.RemoveAll(row => map != null && map.FlexMapEntries.Any(e => e.SectionIndex == map.GetSectionIndexValue() && e.StartLocation == row.CurrentLocation.Start));
            Entries.Clear();
            if (map != null)
            {
                foreach (MapEntry entry in map.FlexMapEntries.Where(e => e.SectionIndex == map.GetSectionIndexValue()).OrderBy(e => e.StartLocation))
                {
                    var result = new ResultValue { ObjectId = entry.ObjectID, ArrayIndex = entry.ArrayIndex, Subfield = entry.SubFieldType, DataType = entry.DataType };
                    Entries.Add(new MapEntryVM(this, new MapEntryVM.Location { Start = entry.StartLocation },
                                               new MapEntryVM.Slot { Id = entry.SlotId, Flag = entry.SlotFlag },
                                               entry.ToolType, entry.ToolName, entry.EntryScope, result));
                }
            }
            foreach (MapEntryVM row in _AddedRows)
                Entries.Add(row);
        }

        private void OnAddEntry()
        {
            uint start = Entries.Select(row => row.CurrentLocation.Start + (uint)ChannelTypeHelper.GetRelevantTypeSize(row.CurrentResultValue.DataType))
                                .DefaultIfEmpty(0u).Max();
            var slot = new MapEntryVM.Slot { Id = _SensorController.Sensor.Inspection.InspectionNumber };
            var entry = new MapEntryVM(this, new MapEntryVM.Location { Start = start }, slot, SelectedTool.ToolTypeInt,
                                       SelectedTool.ToolNameValue.ActualValue, 1, new ResultValue());
            _AddedRows.Add(entry);
            Entries.Add(entry);
            entry.IsOpen = true;
        }
    }
}
