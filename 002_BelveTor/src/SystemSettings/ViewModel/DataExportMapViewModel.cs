/*
 * Mirrors the controller's data export map as a list of row view models and rebuilds that list
 * whenever the map is replaced. LoadEntries is the only place rows are made. The constructor calls
 * it, a DataExportMap change notice calls it, and each editing method calls it after writing a new
 * entry list to the map. New entries are built from pairs of an optional tool and a data value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common.WeakEvents;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The data export map as the settings screen shows it: one row per entry of the sensor's map.
    /// The Test methods (the debug choices of DataExportViewModel.TestType) fill the map with
    /// sample entries.
    /// </summary>
    public class DataExportMapViewModel : ViewModelBase
    {
        private readonly ISensorController _SensorController;

        public DataExportMapViewModel(ISensorController sensorController, IEventAggregator aggregator)
        {
            _SensorController = sensorController;
            Entries = new ObservableCollection<DataExportMapEntryVM>();
            // The command is only available while the controller holds a map, and OnAddEntry
            // relies on that.
            AddEntryCommand = new DelegateCommand(OnAddEntry, () => _SensorController.DataExportMap != null);
            // A controller that raises no PropertyChanged gets no subscription, so its rows are
            // rebuilt only by this class's own edits.
            var session = sensorController as INotifyPropertyChanged;
            if (session != null)
                session.PropertyChangedWeakSubscribe(this, (t, s, e) => t.Session_PropertyChanged(e));
            LoadEntries();
        }

        public ObservableCollection<DataExportMapEntryVM> Entries { get; private set; }

        /// <summary>Adds an entry exporting the inspection's first value at the end of the map; its row picks another.</summary>
        public DelegateCommand AddEntryCommand { get; private set; }

        private void OnAddEntry()
        {
            var map = _SensorController.DataExportMap;
            // Takes the inspection's first non-null value; First throws when the inspection offers
            // none.
            DataValue value = InspectionValues().First().Item2;
            var type = DataExportNodeViewModel.GetChannelDataType(value.ObjectType.ToString());
            // The start location is the current count, so a map of 3 entries gets the new one at
            // 3; the tool fields and the scope are 0, the same as the inspection entries
            // SetEntries makes.
            var entry = new MapEntry(type, (uint)map.Entries.Count, 0, null, 0, (uint)value.NumericID, 1, 0, 0, 0, (uint)ChannelTypeHelper.GetRelevantTypeSize(type));
            // The map is given a whole new list rather than one appended entry, and the rows are
            // then rebuilt from it.
            map.SetEntries(map.Entries.Concat(new[] { entry }).ToList());
            LoadEntries();
        }

        /// <summary>The session makes a new map each time the sensor's map changes.</summary>
        private void Session_PropertyChanged(PropertyChangedEventArgs e)
        {
            // Only a change of the DataExportMap property reloads the rows; other properties are
            // ignored.
            if (e.PropertyName == "DataExportMap")
                ViewModelBase.Invoke(LoadEntries);
        }

        public void TestEmptyMap()
        {
            SetEntries(Enumerable.Empty<Tuple<Tool, DataValue>>());
        }

        public void TestReset()
        {
            // The reset happens on the controller, and the rows are rebuilt from whatever map it
            // holds afterwards.
            _SensorController.ResetDataExportMap();
            LoadEntries();
        }

        public void TestAdd1000Entries()
        {
            var values = InspectionValues().ToList();
            // Cycles through the inspection values: with 8 values, position 8 takes value 0 (8 %
            // 8). With no values, the modulo throws DivideByZeroException.
            SetEntries(Enumerable.Range(0, 1000).Select(i => values[i % values.Count]));
        }

        public void TestAddBlobToolEntries()
        {
            SetEntries(ToolValues(tool => tool.ToolTypeString == "Blob"));
        }

        public void TestAddAllPossibleEntries()
        {
            SetEntries(InspectionValues().Concat(ToolValues(tool => true)));
        }

        public void TestAddInspectionEntries()
        {
            SetEntries(InspectionValues());
        }

        /// <summary>The values an inspection entry offers (see DataExportNodeViewModel.CreateTree).</summary>
        private IEnumerable<Tuple<Tool, DataValue>> InspectionValues()
        {
            Inspection inspection = _SensorController.Sensor.Inspection;
            return new DataValue[]
            {
                inspection.InspectionResultNameValue, inspection.InspectionNumberValue, inspection.InspectionPass, inspection.FrameNumberValue,
                inspection.ExecutionTimeValue, inspection.HistoryTotalPassedValue, inspection.HistoryTotalFailedValue, inspection.HistoryTotalMissedTriggersValue,
            }.Where(v => v != null).Select(v => Tuple.Create((Tool)null, v));
        }

        /// <summary>The values a tool entry offers: the tool's name, then its results the map can take.</summary>
        private IEnumerable<Tuple<Tool, DataValue>> ToolValues(Func<Tool, bool> toolFilter)
        {
            // Each tool contributes its name value first, then only the results that both node
            // checks accept, each paired with the tool.
            return _SensorController.Sensor.Inspection.Tools.Where(toolFilter).SelectMany(tool =>
                new DataValue[] { tool.ToolNameValue }
                    .Concat(tool.Results.Where(v => NodeViewModel.UpstreamListIncludeDataValueType(v) && NodeViewModel.UpstreamListIncludeDataValueNode(v)))
                    .Select(v => Tuple.Create(tool, v)));
        }

        private void SetEntries(IEnumerable<Tuple<Tool, DataValue>> values)
        {
            // The index from Select becomes the entry's start location, so entries are numbered 0,
            // 1, 2 and so on, not offset by the sizes before them.
            _SensorController.DataExportMap.SetEntries(values.Select((v, position) =>
            {
                var type = DataExportNodeViewModel.GetChannelDataType(v.Item2.ObjectType.ToString());
                // Tool entries carry the tool's type number, its name and scope 1, and inspection
                // entries carry 0, null and scope 0. The array index is 1 and the slot, subfield
                // and section are 0.
                return new MapEntry(type, (uint)position, v.Item1 == null ? 0 : v.Item1.ToolTypeInt, v.Item1 == null ? null : v.Item1.ToolNameValue.ActualValue,
                                    0, (uint)v.Item2.NumericID, 1, 0, (byte)(v.Item1 == null ? 0 : 1), 0, (uint)ChannelTypeHelper.GetRelevantTypeSize(type));
            }).ToList());
            LoadEntries();
        }

        private void LoadEntries()
        {
            // Rows are cleared first, so a missing map leaves the list empty rather than showing
            // old rows.
            Entries.Clear();
            if (_SensorController.DataExportMap == null)
                return;
            var entries = _SensorController.DataExportMap.Entries;
            // Each row keeps its index, so its edits are written back to the same position in the
            // map.
            for (int i = 0; i < entries.Count; i++)
                Entries.Add(new DataExportMapEntryVM(_SensorController, i, entries[i]));
        }
    }
}
