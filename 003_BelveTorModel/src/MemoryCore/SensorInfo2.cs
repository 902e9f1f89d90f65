using System.Runtime.InteropServices;
using BelveTor.Networking;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// What a sensor says of itself in a backup or before a restore, as the fixed-size block it
    /// sends (strings are zero-padded ANSI).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct SensorInfo2
    {
        public const int FEATURE_COUNT = 32;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Model;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SensorName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SerialNumber;

        public uint IPAddress;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Family;

        public uint FirmwareProtocolVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string FirmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string ReleaseType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string BuildNumber;

        public uint PlatformID;

        public uint PlatformVersion;

        /// <summary>
        /// One entry per optional feature: non-zero where the sensor has it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FEATURE_COUNT)]
        public byte[] SupportedFeatureList;

        /// <summary>
        /// One entry per optional feature: non-zero where the sensor's settings use it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FEATURE_COUNT)]
        public byte[] UsedFeatureList;

        /// <summary>
        /// An emulator runs on this computer, so it reports no address or a loopback one.
        /// </summary>
        public bool IsLikelyFromEmulator
        {
            get { return IPAddress == 0 || new IPv4Address(IPAddress).Text.StartsWith("127."); }
        }

        /// <summary>
        /// Whether the sensor filled in its platform's ID and version.
        /// </summary>
        public bool SupportsPlaformIDAndVersionInfo
        {
            get { return PlatformID != 0; }
        }

        /// <summary>
        /// Older sensors send no feature lists: they have and use none of the optional features.
        /// </summary>
        public void HandleBackwardCompatibility()
        {
            if (SupportedFeatureList == null)
                SupportedFeatureList = new byte[FEATURE_COUNT];
            if (UsedFeatureList == null)
                UsedFeatureList = new byte[FEATURE_COUNT];
        }
    }
}
