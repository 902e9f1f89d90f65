using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// The fixed-size header in front of every packet the sensor exports: the header size, the
    /// payload type and the payload size (32-bit little-endian words), then reserved bytes up to
    /// DEFAULT_EXPORT_HEADER_SIZE_BYTES.
    /// </summary>
    public class StandardExportHeader
    {
        public const int DEFAULT_EXPORT_HEADER_SIZE_BYTES = 64;

        public const uint PAYLOAD_TYPE_PUBLISH_LOG_ABORTED = 0x21;
        public const uint PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED = 0x31;
        public const uint PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED = 0x32;
        public const uint PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED = 0x33;

        public class ExportPayloadInfo
        {
            public uint SizeBytes { get; set; }
        }

        private readonly ExportPayloadInfo _PayloadInfo = new ExportPayloadInfo();

        public uint PayloadType { get; set; }

        public ExportPayloadInfo PayloadInfo
        {
            get { return _PayloadInfo; }
        }

        public void Reset()
        {
            PayloadType = 0;
            _PayloadInfo.SizeBytes = 0;
        }

        public void CopyFrom(StandardExportHeader other)
        {
            PayloadType = other.PayloadType;
            _PayloadInfo.SizeBytes = other.PayloadInfo.SizeBytes;
        }

        /// <summary>
        /// Reads one header. False when fewer bytes than a header are available, or when the
        /// header does not give its own size; the header is then left reset.
        /// </summary>
        public bool FromStream(BinaryReader reader, int bytesAvailable)
        {
            Reset();
            if (bytesAvailable < DEFAULT_EXPORT_HEADER_SIZE_BYTES)
            {
                return false;
            }
            byte[] header = reader.ReadBytes(DEFAULT_EXPORT_HEADER_SIZE_BYTES);
            using (BinaryReader fields = new BinaryReader(new MemoryStream(header)))
            {
                if (fields.ReadUInt32() != DEFAULT_EXPORT_HEADER_SIZE_BYTES)
                {
                    return false;
                }
                PayloadType = fields.ReadUInt32();
                _PayloadInfo.SizeBytes = fields.ReadUInt32();
            }
            return true;
        }

        public void ToStream(BinaryWriter writer)
        {
            writer.Write((uint)DEFAULT_EXPORT_HEADER_SIZE_BYTES);
            writer.Write(PayloadType);
            writer.Write(_PayloadInfo.SizeBytes);
            writer.Write(new byte[DEFAULT_EXPORT_HEADER_SIZE_BYTES - 3 * sizeof(uint)]);
        }
    }
}
