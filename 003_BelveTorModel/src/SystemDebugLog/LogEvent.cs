using System;
using BelveTor.Languages;

namespace BelveTor.Model.SystemDebugLog
{
    /// <summary>
    /// One entry of the sensor's system debug log: when it happened (boot number, hour count and
    /// time since boot), what kind of event it is, where it came from, and its text.
    /// </summary>
    public class LogEvent
    {
        public uint BootNumber { get; set; }

        public uint HourCount { get; set; }

        /// <summary>
        /// Time since the sensor booted.
        /// </summary>
        public TimeSpan Timestamp { get; set; }

        public TextKey CategoryTextKey { get; set; }

        public TextKey SourceTextKey { get; set; }

        public uint ID { get; set; }

        public int SlotNumber { get; set; }

        public TextKey ToolTypeTextKey { get; set; }

        public string ToolName { get; set; }

        public string Module { get; set; }

        public TextKey CaptionTextKey { get; set; }

        public string Data { get; set; }
    }
}
