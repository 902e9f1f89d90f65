using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// A file of typed payloads with a table of contents (all numbers 32-bit little-endian): the
    /// header (TOCHeader.MAGIC, overall payload type, version, entry count), one entry per payload
    /// (type, version, component index, offset from the file's start, size), then the payloads.
    /// </summary>
    public class TOCDataSet
    {
        private readonly List<KeyValuePair<TOCEntry, byte[]>> _Payloads = new List<KeyValuePair<TOCEntry, byte[]>>();
        private TOCHeader _Header;

        public TOCDataSet(PayloadType overallPayloadType, uint version)
        {
            _Header.OverallPayloadType = overallPayloadType;
            _Header.Version = version;
        }

        public TOCHeader Header
        {
            get { return _Header; }
        }

        /// <summary>
        /// The payload is a byte array, or a struct or number written as its bytes.
        /// </summary>
        public void AddEntry(PayloadType payloadType, uint version, uint componentIndex, object payload)
        {
            TOCEntry entry = new TOCEntry { PayloadType = payloadType, Version = version, ComponentIndex = componentIndex };
            _Payloads.Add(new KeyValuePair<TOCEntry, byte[]>(entry, TOCUtils.ToBytes(payload)));
            _Header.EntryCount = (uint)_Payloads.Count;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(TOCHeader.MAGIC);
            writer.Write((uint)_Header.OverallPayloadType);
            writer.Write(_Header.Version);
            writer.Write((uint)_Payloads.Count);
            uint offset = (uint)(TOCHeader.SIZE_BYTES + _Payloads.Count * TOCEntry.SIZE_BYTES);
            foreach (var payload in _Payloads)
            {
                writer.Write((uint)payload.Key.PayloadType);
                writer.Write(payload.Key.Version);
                writer.Write(payload.Key.ComponentIndex);
                writer.Write(offset);
                writer.Write((uint)payload.Value.Length);
                offset += (uint)payload.Value.Length;
            }
            foreach (var payload in _Payloads)
            {
                writer.Write(payload.Value);
            }
        }

        /// <summary>
        /// ArgumentException when the stream holds no whole TOC file.
        /// </summary>
        public static TOCDataSet Read(BinaryReader reader)
        {
            long start = reader.BaseStream.Position;
            TOCHeader header;
            TOCEntry[] entries;
            if (!TOCUtils.Read(reader, out header, out entries))
            {
                throw new ArgumentException("Incomplete TOC file");
            }
            TOCDataSet dataSet = new TOCDataSet(header.OverallPayloadType, header.Version);
            foreach (TOCEntry entry in entries)
            {
                reader.BaseStream.Position = start + entry.Offset;
                dataSet._Payloads.Add(new KeyValuePair<TOCEntry, byte[]>(entry, reader.ReadBytes((int)entry.Size)));
            }
            dataSet._Header.EntryCount = header.EntryCount;
            return dataSet;
        }

        /// <summary>
        /// The first payload of the given type; null when the file holds none.
        /// </summary>
        public byte[] this[PayloadType type]
        {
            get { return _Payloads.Where(p => p.Key.PayloadType == type).Select(p => p.Value).FirstOrDefault(); }
        }

        public T TypedPayload<T>(PayloadType type)
        {
            byte[] bytes = this[type];
            if (bytes == null)
            {
                throw new ArgumentException("No payload " + type);
            }
            return TOCUtils.FromBytes<T>(bytes);
        }
    }
}
