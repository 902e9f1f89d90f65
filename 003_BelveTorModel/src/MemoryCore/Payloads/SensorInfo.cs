using System.Runtime.InteropServices;

namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// The sensor a file's data came from, as written into inspection and log files.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SensorInfo
    {
        /// <summary>
        /// Field order and sizes fix the byte layout in files. Changing them changes how every
        /// existing file reads.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string SensorName;
        /// <summary>
        /// Each 32-byte text field holds at most 31 characters, because the terminator takes one
        /// byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string ModelNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FirmwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string MACAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string IPAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SubnetMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Gateway;
        // Fields from here on were added in 2.0.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SeriesID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FamilyID;
        /// <summary>
        /// From data written before 2.0 these read as 0, because BytesToStruct zero-fills what is
        /// missing.
        /// </summary>
        public uint PlatformNumericId;
        public uint PlatformVersion;

        public SensorInfo(string sensorName, string modelNumber, string serialNumber, string firmwareVersion, string macAddress,
            string ipAddress, string subnetMask, string gateway, string seriesID, string familyID, uint platformNumericId, uint platformVersion)
        {
            SensorName = sensorName;
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            FirmwareVersion = firmwareVersion;
            MACAddress = macAddress;
            IPAddress = ipAddress;
            SubnetMask = subnetMask;
            Gateway = gateway;
            SeriesID = seriesID;
            FamilyID = familyID;
            PlatformNumericId = platformNumericId;
            PlatformVersion = platformVersion;
        }

        /// <summary>
        /// Data written before 2.0 ends before the 2.0 fields: they read as empty, never null.
        /// </summary>
        public void HandleBackwardCompatibility()
        {
            // Only the string fields need this. The numeric 2.0 fields already read as 0.
            SeriesID = SeriesID ?? "";
            FamilyID = FamilyID ?? "";
        }
    }
}
