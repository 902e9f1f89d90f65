using System;
using System.Globalization;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A time on the sensor: clock ticks since it booted and the clock's ticks per second, with
    /// the hour count and boot number it belongs to (0 where not known).
    /// </summary>
    public class TimeStampEntry
    {
        public TimeStampEntry(uint ticksPerSecond, ulong ticks, uint hourCount, uint bootNumber)
        {
            TicksPerSecond = ticksPerSecond;
            Ticks = ticks;
            HourCount = hourCount;
            BootNumber = bootNumber;
        }

        public uint TicksPerSecond { get; private set; }

        public ulong Ticks { get; private set; }

        public uint HourCount { get; private set; }

        public uint BootNumber { get; private set; }

        /// <summary>
        /// Zero while the clock rate is not known.
        /// </summary>
        public TimeSpan UpTime
        {
            get { return TicksPerSecond == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds((double)Ticks / TicksPerSecond); }
        }

        /// <summary>
        /// Days padded to three digits, then hours, minutes and seconds: "001 02:03:04".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, @"{0:ddd\ hh\:mm\:ss}", UpTime);
        }
    }
}
