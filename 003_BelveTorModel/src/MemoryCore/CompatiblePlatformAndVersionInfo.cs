using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// The sensor platforms (numeric ID and version) whose inspections the connected sensor
    /// accepts, read from the sensor's list of 32-bit ID and version pairs.
    /// </summary>
    public class CompatiblePlatformAndVersionInfo
    {
        private readonly List<KeyValuePair<uint, uint>> _Platforms = new List<KeyValuePair<uint, uint>>();

        public static CompatiblePlatformAndVersionInfo FromBytes(byte[] data)
        {
            CompatiblePlatformAndVersionInfo info = new CompatiblePlatformAndVersionInfo { IsReady = true };
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                while (reader.BaseStream.Length - reader.BaseStream.Position >= 2 * sizeof(uint))
                {
                    info._Platforms.Add(new KeyValuePair<uint, uint>(reader.ReadUInt32(), reader.ReadUInt32()));
                }
            }
            return info;
        }

        /// <summary>
        /// The platform of the sensors that report none: the 2MP grayscale one (ID 1, version 1).
        /// </summary>
        public void SetToDefault2MPGrayscale()
        {
            _Platforms.Clear();
            _Platforms.Add(new KeyValuePair<uint, uint>(1, 1));
            IsReady = true;
        }

        /// <summary>
        /// False until the sensor's list has been read.
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// The check for the platform numbers as a file stores them.
        /// </summary>
        public bool IsPlatformSupportedRaw(uint platformNumericID, uint platformVersion)
        {
            return IsPlatformSupported(platformNumericID, platformVersion);
        }

        public bool IsPlatformSupported(uint platformNumericID, uint platformVersion)
        {
            return _Platforms.Any(p => p.Key == platformNumericID && p.Value == platformVersion);
        }
    }
}
