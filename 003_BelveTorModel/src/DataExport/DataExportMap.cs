using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;

namespace BelveTor.Model.DataExport
{
    /// <summary>
    /// The map of result values the sensor sends on its data export channel, as the block the
    /// sensor holds.
    /// </summary>
    public class DataExportMap
    {
        private readonly EnumerationValue _Channel;
        private readonly List<MapEntry> _Entries;

        /// <param name="channel">The data export channel state ("Disabled" when off).</param>
        public DataExportMap(byte[] mapData, EnumerationValue channel)
        {
            MapData = mapData;
            _Channel = channel;
            _Entries = MapEntry.ReadAll(mapData);
        }

        public byte[] MapData { get; private set; }

        public IReadOnlyList<MapEntry> Entries
        {
            get { return _Entries; }
        }

        /// <summary>Takes the entries in place of the map's ones and rewrites the map block.</summary>
        public void SetEntries(IEnumerable<MapEntry> entries)
        {
            _Entries.Clear();
            _Entries.AddRange(entries);
            MapData = MapEntry.WriteAll(_Entries);
        }

        public bool IsDataExportEnabled()
        {
            return _Channel != null && _Channel.ActualValue != null && _Channel.ActualValue.TextID != "Disabled";
        }

        /// <summary>Puts the entry in place of the one at the position (counted from 0) and rewrites the map block.</summary>
        public void UpdateEntry(int position, MapEntry entry)
        {
            _Entries[position] = entry;
            MapData = MapEntry.WriteAll(_Entries);
        }

        /// <summary>True when some entry takes its value from the inspection in this slot.</summary>
        public bool IsInspectionFoundInMap(ushort slot)
        {
            return _Entries.Any(e => e.SlotId == slot);
        }
    }
}
