using System.Collections.Generic;
using System.IO;

namespace BelveTor.Model.MemoryCore.Payloads
{
    public enum PayloadType : uint
    {
        INSPECTION_IMG_CAPT = 1,
    }

    /// <summary>
    /// A file of typed payloads with a table of contents: the entry count, then per entry its
    /// payload type, its length and its bytes (32-bit little-endian numbers).
    /// </summary>
    public class TOCDataSet
    {
        private readonly Dictionary<PayloadType, byte[]> _Payloads = new Dictionary<PayloadType, byte[]>();

        public static TOCDataSet Read(BinaryReader reader)
        {
            TOCDataSet dataSet = new TOCDataSet();
            uint count = reader.ReadUInt32();
            for (uint i = 0; i < count; i++)
            {
                PayloadType type = (PayloadType)reader.ReadUInt32();
                int length = reader.ReadInt32();
                dataSet._Payloads[type] = reader.ReadBytes(length);
            }
            return dataSet;
        }

        /// <summary>
        /// The payload of the given type; a type the file doesn't hold throws
        /// KeyNotFoundException.
        /// </summary>
        public byte[] this[PayloadType type]
        {
            get { return _Payloads[type]; }
        }
    }
}
