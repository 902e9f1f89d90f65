using System;
using System.Collections.Generic;

namespace BelveTor.Model.ErrorHandling
{
    /// <summary>
    /// A bounded log of timestamped entries; the oldest entries drop out once it is full.
    /// CommsLog holds the command traffic.
    /// </summary>
    public class RuntimeLog
    {
        public class LogEntry
        {
            public LogEntry(string info)
            {
                TimeStamp = DateTime.Now;
                Info = info;
            }

            public DateTime TimeStamp { get; private set; }

            /// <summary>
            /// Settable, so an entry can be filled in while its data arrives.
            /// </summary>
            public string Info { get; set; }
        }

        public static readonly RuntimeLog CommsLog = new RuntimeLog(1000);

        private readonly int _MaximumEntries;
        private readonly Queue<LogEntry> _Entries = new Queue<LogEntry>();

        public RuntimeLog(int maximumEntries)
        {
            _MaximumEntries = maximumEntries;
        }

        public LogEntry AddEntry(string info)
        {
            LogEntry entry = new LogEntry(info);
            lock (_Entries)
            {
                _Entries.Enqueue(entry);
                while (_Entries.Count > _MaximumEntries)
                {
                    _Entries.Dequeue();
                }
            }
            return entry;
        }
    }
}
