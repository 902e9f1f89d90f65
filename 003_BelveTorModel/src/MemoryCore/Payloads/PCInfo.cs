using System;
using System.Runtime.InteropServices;

namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// The PC a file was captured or saved on, and when.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PCInfo
    {
        /// <summary>
        /// ByValTStr with SizeConst 64 includes the terminator, so at most 63 characters are
        /// written and longer text is cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string MachineName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string UserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string OSVersion;
        /// <summary>
        /// Ticks are UTC, so convert them back with DateTimeKind.Utc.
        /// </summary>
        public long TimeStampUtcTicks;

        public static PCInfo CreateCurrent()
        {
            return new PCInfo
            {
                MachineName = Environment.MachineName,
                UserName = Environment.UserName,
                OSVersion = Environment.OSVersion.VersionString,
                TimeStampUtcTicks = DateTime.UtcNow.Ticks
            };
        }
    }
}
