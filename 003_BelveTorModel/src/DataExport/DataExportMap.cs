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
        private readonly ByteArrayValue _MapValue;
        private readonly List<MapEntry> _Entries;

        /// <param name="channel">The data export channel state ("Disabled" when off).</param>
        /// <param name="mapValue">The sensor's map value that each change of the entries is written to.</param>
        public DataExportMap(byte[] mapData, EnumerationValue channel, ByteArrayValue mapValue)
        {
            MapData = mapData;
            _Channel = channel;
            _MapValue = mapValue;
            _Entries = MapEntry.ReadAll(mapData);
        }

        public byte[] MapData { get; private set; }

        public IReadOnlyList<MapEntry> Entries
        {
            get { return _Entries; }
        }

        /// <summary>Takes the entries in place of the map's ones and writes the map block to the sensor.</summary>
        public void SetEntries(IEnumerable<MapEntry> entries)
        {
            _Entries.Clear();
            _Entries.AddRange(entries);
            ToSensor();
        }

        public bool IsDataExportEnabled()
        {
            return _Channel != null && _Channel.ActualValue != null && _Channel.ActualValue.TextID != "Disabled";
        }

        /// <summary>Puts the entry in place of the one at the position (counted from 0) and writes the map block to the sensor.</summary>
        public void UpdateEntry(int position, MapEntry entry)
        {
            _Entries[position] = entry;
            ToSensor();
        }

        private void ToSensor()
        {
            MapData = MapEntry.WriteAll(_Entries);
            if (_MapValue == null)
                return;
            _MapValue.PendingValue = MapData.ToList();
            _MapValue.PushValueToServer();
        }

        /// <summary>True when some entry takes its value from the inspection in this slot.</summary>
        public bool IsInspectionFoundInMap(ushort slot)
        {
            return _Entries.Any(e => e.SlotId == slot);
        }
    }
}
