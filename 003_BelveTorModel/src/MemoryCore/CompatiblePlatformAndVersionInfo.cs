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
            CompatiblePlatformAndVersionInfo info = new CompatiblePlatformAndVersionInfo();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                while (reader.BaseStream.Length - reader.BaseStream.Position >= 2 * sizeof(uint))
                {
                    info._Platforms.Add(new KeyValuePair<uint, uint>(reader.ReadUInt32(), reader.ReadUInt32()));
                }
            }
            return info;
        }

        public bool IsPlatformSupported(uint platformNumericID, uint platformVersion)
        {
            return _Platforms.Any(p => p.Key == platformNumericID && p.Value == platformVersion);
        }
    }
}
