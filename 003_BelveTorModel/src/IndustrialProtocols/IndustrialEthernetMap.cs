using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.IndustrialProtocols
{
    /// <summary>
    /// The map of result values the sensor publishes over its industrial protocols, as the
    /// block the sensor holds. It can be saved to and loaded from a file and sent back to the sensor.
    /// </summary>
    public class IndustrialEthernetMap : INotifyPropertyChanged
    {
        private readonly ByteArrayValue _MapValue;
        private bool _IsMapChanged;

        /// <param name="mapValue">The sensor's map value that ToSensor writes.</param>
        public IndustrialEthernetMap(byte[] mapData, ByteArrayValue mapValue)
        {
            _MapValue = mapValue;
            SetMapData(mapData);
        }

        /// <summary>The kinds of value a map entry sends; the data export map names some differently (Float, Signed16, ...).</summary>
        public enum ChannelDataType : byte
        {
            Bool,
            int16_t,
            uint16_t,
            int32_t,
            uint32_t,
            float_t,
            String32,
            String64,
            String100,
            Unsigned8,
            String,

            Float = float_t,
            Signed16 = int16_t,
            Unsigned16 = uint16_t,
            Signed32 = int32_t,
            Unsigned32 = uint32_t,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The protocol whose section of the map is edited.</summary>
        public ChannelProtocolType MapProtocol { get; set; }

        public byte[] MapData { get; private set; }

        public IReadOnlyList<MapEntry> FlexMapEntries { get; private set; }

        /// <summary>The map here differs from the one the sensor holds.</summary>
        public bool IsMapChanged
        {
            get { return _IsMapChanged; }
            set
            {
                if (_IsMapChanged == value)
                    return;
                _IsMapChanged = value;
                FirePropertyChanged("EnableApplyButton");
            }
        }

        /// <summary>True when some entry takes its value from the inspection in this slot.</summary>
        public bool IsInspectionFoundInMap(ushort slot)
        {
            return FlexMapEntries.Any(e => e.SlotId == slot);
        }

        /// <summary>The section of the map that holds the entries of MapProtocol.</summary>
        public ushort GetSectionIndexValue()
        {
            return (ushort)MapProtocol;
        }

        /// <summary>
        /// True when a value of the type starting at startLocation overlaps no entry of the edited
        /// section other than the one at entryLocation, which it would replace.
        /// </summary>
        public bool WillThisFit(uint startLocation, int entryLocation, ChannelDataType type)
        {
            uint end = startLocation + (uint)ChannelTypeHelper.GetRelevantTypeSize(type);
            return !FlexMapEntries.Any(e => e.SectionIndex == GetSectionIndexValue() && e.StartLocation != entryLocation &&
                                            e.StartLocation < end && startLocation < e.EndLocation);
        }

        /// <summary>
        /// Puts the entry in place of the one at its start in its section (or adds it); returns the
        /// entry stored, or null when it doesn't fit.
        /// </summary>
        public MapEntry UpdateEntry(MapEntry entry)
        {
            if (!WillThisFit(entry.StartLocation, (int)entry.StartLocation, entry.DataType))
                return null;
            var entries = FlexMapEntries.Where(e => e.SectionIndex != entry.SectionIndex || e.StartLocation != entry.StartLocation).ToList();
            entries.Add(entry);
            SetMapData(MapEntry.WriteAll(entries.OrderBy(e => e.SectionIndex).ThenBy(e => e.StartLocation)));
            FirePropertyChanged("MapEntries");
            IsMapChanged = true;
            return entry;
        }

        public void ToDisk(string path)
        {
            File.WriteAllBytes(path, MapData);
        }

        /// <summary>Loads a saved map in place of this one; it differs from the sensor's until sent.</summary>
        public void FromDisk(string path)
        {
            SetMapData(File.ReadAllBytes(path));
            FirePropertyChanged("MapEntries");
            IsMapChanged = true;
        }

        /// <summary>Takes the map the sensor now holds in place of this one.</summary>
        public void FromSensor(byte[] mapData)
        {
            SetMapData(mapData);
            IsMapChanged = false;
        }

        public void ToSensor()
        {
            _MapValue.PendingValue = MapData.ToList();
            _MapValue.PushValueToServer();
            IsMapChanged = false;
        }

        private void SetMapData(byte[] mapData)
        {
            MapData = mapData ?? new byte[0];
            FlexMapEntries = MapEntry.ReadAll(MapData);
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
