using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// The fixed-size header in front of every request the host sends on an export port: the
    /// header size, the payload type, the payload size and the frame to release (32-bit
    /// little-endian words), then reserved bytes up to HEADER_SIZE_BYTES.
    /// </summary>
    public class StandardImportHeader
    {
        public const int HEADER_SIZE_BYTES = 32;

        public const ushort IMPORT_HEADER_RELEASE_EXPORTED_FRAME = 1;
        public const ushort IMPORT_HEADER_DOWNLOAD_SENSOR_INFO = 2;
        public const ushort IMPORT_HEADER_USER_LOGIN_TO_CONNECT = 3;
        public const ushort IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE = 4;
        public const ushort IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE = 5;

        public int HeaderSizeBytes
        {
            get { return HEADER_SIZE_BYTES; }
        }

        public uint PayloadType { get; set; }

        public uint PayloadInfoSizeBytes { get; set; }

        public uint ReleaseFrameNumber { get; set; }

        public void ToStream(BinaryWriter writer)
        {
            writer.Write((uint)HEADER_SIZE_BYTES);
            writer.Write(PayloadType);
            writer.Write(PayloadInfoSizeBytes);
            writer.Write(ReleaseFrameNumber);
            writer.Write(new byte[HEADER_SIZE_BYTES - 4 * sizeof(uint)]);
        }
    }
}
