using System;
using System.Collections.Generic;
using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTor.Model.IndustrialProtocols
{
    /// <summary>
    /// One result value placed in a map the sensor sends out: where it starts in the output block,
    /// which inspection slot and result object it comes from, and how it is sent.
    /// </summary>
    public class MapEntry
    {
        /// <summary>Bytes one entry takes in the map block the sensor holds.</summary>
        public const int RecordSize = 24;

        private MapEntry()
        {
        }

        public MapEntry(ChannelDataType dataType, uint startLocation, int toolType, string toolName, ushort slotId, uint objectID, uint arrayIndex,
                        ushort subFieldType, byte entryScope, ushort sectionIndex, uint size)
        {
            DataType = dataType;
            StartLocation = startLocation;
            ToolType = (ushort)toolType;
            ToolName = toolName;
            SlotId = slotId;
            ObjectID = objectID;
            ArrayIndex = (ushort)arrayIndex;
            SubFieldType = subFieldType;
            EntryScope = entryScope;
            SectionIndex = sectionIndex;
            Size = (ushort)size;
        }

        /// <summary>An entry that also carries the flag of its inspection slot; the three options are sent as zero.</summary>
        public MapEntry(ChannelDataType dataType, uint startLocation, int toolType, string toolName, ushort slotId, uint objectID, uint arrayIndex,
                        ushort subFieldType, byte entryScope, ushort sectionIndex, uint size, int option1, int option2, int option3, byte slotFlag)
            : this(dataType, startLocation, toolType, toolName, slotId, objectID, arrayIndex, subFieldType, entryScope, sectionIndex, size)
        {
            SlotFlag = slotFlag;
        }

        public uint StartLocation { get; private set; }
        public ushort SlotId { get; private set; }
        public ushort ArrayIndex { get; private set; }
        public uint ObjectID { get; private set; }
        public ushort SubFieldType { get; private set; }
        public ChannelDataType DataType { get; private set; }
        public byte EntryScope { get; private set; }
        /// <summary>The section of the map (one per protocol) the entry belongs to.</summary>
        public ushort SectionIndex { get; private set; }
        public ushort ToolType { get; private set; }
        /// <summary>The tool's name as shown when the entry was made; not kept in the map block.</summary>
        public string ToolName { get; private set; }
        public ushort Size { get; private set; }
        public byte SlotFlag { get; private set; }

        /// <summary>The first location after the entry's value.</summary>
        public uint EndLocation
        {
            get { return StartLocation + (uint)ChannelTypeHelper.GetRelevantTypeSize(DataType); }
        }

        /// <summary>
        /// Reads the entries of a map block: records of RecordSize bytes (start location, slot,
        /// array index, object id, subfield, data type, scope, section, tool type, size, slot flag),
        /// little endian. A trailing partial record is ignored.
        /// </summary>
        public static List<MapEntry> ReadAll(byte[] mapData)
        {
            var entries = new List<MapEntry>();
            if (mapData == null)
                return entries;
            for (int offset = 0; offset + RecordSize <= mapData.Length; offset += RecordSize)
            {
                entries.Add(new MapEntry
                {
                    StartLocation = BitConverter.ToUInt32(mapData, offset),
                    SlotId = BitConverter.ToUInt16(mapData, offset + 4),
                    ArrayIndex = BitConverter.ToUInt16(mapData, offset + 6),
                    ObjectID = BitConverter.ToUInt32(mapData, offset + 8),
                    SubFieldType = BitConverter.ToUInt16(mapData, offset + 12),
                    DataType = (ChannelDataType)mapData[offset + 14],
                    EntryScope = mapData[offset + 15],
                    SectionIndex = BitConverter.ToUInt16(mapData, offset + 16),
                    ToolType = BitConverter.ToUInt16(mapData, offset + 18),
                    Size = BitConverter.ToUInt16(mapData, offset + 20),
                    SlotFlag = mapData[offset + 22],
                });
            }
            return entries;
        }

        /// <summary>Writes the entries as the map block ReadAll reads.</summary>
        public static byte[] WriteAll(IEnumerable<MapEntry> entries)
        {
            var data = new List<byte>();
            foreach (MapEntry e in entries)
            {
                data.AddRange(BitConverter.GetBytes(e.StartLocation));
                data.AddRange(BitConverter.GetBytes(e.SlotId));
                data.AddRange(BitConverter.GetBytes(e.ArrayIndex));
                data.AddRange(BitConverter.GetBytes(e.ObjectID));
                data.AddRange(BitConverter.GetBytes(e.SubFieldType));
                data.Add((byte)e.DataType);
                data.Add(e.EntryScope);
                data.AddRange(BitConverter.GetBytes(e.SectionIndex));
                data.AddRange(BitConverter.GetBytes(e.ToolType));
                data.AddRange(BitConverter.GetBytes(e.Size));
                data.Add(e.SlotFlag);
                data.Add(0);
            }
            return data.ToArray();
        }
    }
}
