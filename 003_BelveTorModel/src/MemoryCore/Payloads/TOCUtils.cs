using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// Reads a TOC file's header and entries, and its payloads as byte arrays or structs.
    /// </summary>
    public static class TOCUtils
    {
        /// <summary>
        /// False when the stream is too short for a TOC; throws ArgumentException when it holds
        /// something else.
        /// </summary>
        public static bool Read(BinaryReader reader, out TOCHeader header, out TOCEntry[] entries)
        {
            header = new TOCHeader();
            entries = new TOCEntry[0];
            // Sizes and offsets are measured from this position, so a TOC may start inside a
            // larger stream. ReadPayload's baseOffset must be this same position.
            long start = reader.BaseStream.Position;
            long available = reader.BaseStream.Length - start;
            if (available < TOCHeader.SIZE_BYTES)
            {
                return false;
            }
            // A stream too short returns false before anything is read. A wrong magic throws.
            // After any later false, the reader has already moved past the header.
            if (reader.ReadUInt32() != TOCHeader.MAGIC)
            {
                throw new ArgumentException("Not a TOC file");
            }
            header.OverallPayloadType = (PayloadType)reader.ReadUInt32();
            header.Version = reader.ReadUInt32();
            header.EntryCount = reader.ReadUInt32();
            // The long cast keeps a huge EntryCount from wrapping the product and passing this
            // check.
            if (available < TOCHeader.SIZE_BYTES + (long)header.EntryCount * TOCEntry.SIZE_BYTES)
            {
                return false;
            }
            entries = new TOCEntry[header.EntryCount];
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].PayloadType = (PayloadType)reader.ReadUInt32();
                entries[i].Version = reader.ReadUInt32();
                entries[i].ComponentIndex = reader.ReadUInt32();
                entries[i].Offset = reader.ReadUInt32();
                entries[i].Size = reader.ReadUInt32();
                // Summing as long avoids wrapping. On false, the out array is left partly filled.
                if (entries[i].Offset + (long)entries[i].Size > available)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first payload of the type; ArgumentException when the file holds none.
        /// </summary>
        public static void ReadPayload<T>(BinaryReader reader, long baseOffset, IEnumerable<TOCEntry> entries, PayloadType payloadType, out T payload)
        {
            // Only the first entry of the type is read. Later entries of the same type are
            // ignored.
            TOCEntry[] matching = entries.Where(e => e.PayloadType == payloadType).Take(1).ToArray();
            if (matching.Length == 0)
            {
                throw new ArgumentException("No payload " + payloadType);
            }
            reader.BaseStream.Position = baseOffset + matching[0].Offset;
            payload = FromBytes<T>(reader.ReadBytes((int)matching[0].Size));
        }

        internal static T FromBytes<T>(byte[] bytes)
        {
            // byte[] is returned unchanged. int and uint come from the first 4 bytes, zero-padded
            // and in the machine's byte order (BitConverter), so {0x01} reads as 1 on
            // little-endian.
            if (typeof(T) == typeof(byte[]))
            {
                return (T)(object)bytes;
            }
            if (typeof(T) == typeof(int) || typeof(T) == typeof(uint))
            {
                byte[] number = new byte[4];
                Array.Copy(bytes, number, Math.Min(bytes.Length, 4));
                return typeof(T) == typeof(int) ? (T)(object)BitConverter.ToInt32(number, 0) : (T)(object)BitConverter.ToUInt32(number, 0);
            }
            return BytesToStruct<T>(bytes);
        }

        /// <summary>
        /// The counterpart of FromBytes. Anything that is not int, uint or byte[] must be a struct
        /// that Marshal can size.
        /// </summary>
        internal static byte[] ToBytes(object payload)
        {
            if (payload is int)
            {
                return BitConverter.GetBytes((int)payload);
            }
            if (payload is uint)
            {
                return BitConverter.GetBytes((uint)payload);
            }
            byte[] bytes = payload as byte[];
            return bytes ?? StructToBytes(payload);
        }

        public static byte[] StructToBytes<T>(T value)
        {
            // Marshal.SizeOf gives the marshaled size. PCInfo is three 64-byte strings plus an
            // 8-byte long, 200 bytes.
            byte[] bytes = new byte[Marshal.SizeOf(value)];
            // Pinned so the GC cannot move the array while its address is in use. The finally
            // frees the handle even when marshaling throws.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // fDeleteOld is false because the fresh array holds no earlier structure to
                // release.
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }

        /// <summary>
        /// Bytes shorter than the struct (written by an older version) leave its last fields zero.
        /// </summary>
        public static T BytesToStruct<T>(byte[] bytes)
        {
            // The buffer is at least the struct's size, so PtrToStructure never reads past it.
            // Pre-2.0 SensorInfo data of 288 bytes gets 72 zero bytes to make up 360, and extra
            // bytes are ignored.
            byte[] buffer = new byte[Math.Max(bytes.Length, Marshal.SizeOf(typeof(T)))];
            Array.Copy(bytes, buffer, bytes.Length);
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
