using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Core;
using BelveTor.Model.SystemDebugLog;

namespace BelveTor.Services.SystemDebugLog
{
    /// <summary>
    /// The sensor's system debug log. Its channel is listed with the sensor's other channels;
    /// the session does not open it.
    /// </summary>
    public class SystemDebugLogService : SensorServiceBase, INotifyPropertyChanged
    {
        private readonly ChannelStatus _ChannelStatus = new ChannelStatus("System Debug Log", null);
        private readonly object _EventsLock = new object();
        private readonly BulkObservableCollection<LogEvent> _Events = new BulkObservableCollection<LogEvent>();
        private readonly Dictionary<uint, TextKey> _EventTable = new Dictionary<uint, TextKey>();
        private TimeSpan _UpTime;
        private uint _HourCount;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when a reset of the sensor's log has been answered.
        /// </summary>
        public event Action LogCleared;

        public SystemDebugLogService() : base("System Debug Log")
        {
            _ChannelStatus.SetPreClosed(ServicePortAssignments.SystemDebugLogChannel);
        }

        public ChannelStatus ChannelStatus
        {
            get { return _ChannelStatus; }
        }

        /// <summary>
        /// Whether debug information events are collected along with errors.
        /// </summary>
        public bool CollectDebugLogEvents { get; set; }

        /// <summary>
        /// Time since the sensor booted, as the log last reported it.
        /// </summary>
        public TimeSpan UpTime
        {
            get { return _UpTime; }
            private set
            {
                _UpTime = value;
                FirePropertyChanged("UpTime");
            }
        }

        public uint HourCount
        {
            get { return _HourCount; }
            private set
            {
                _HourCount = value;
                FirePropertyChanged("HourCount");
            }
        }

        public uint BootNumber { get; private set; }

        public uint ClockTicksPerSecond { get; private set; }

        /// <summary>
        /// The caption of each event ID the sensor has reported.
        /// </summary>
        public IDictionary<uint, TextKey> EventTable
        {
            get { return _EventTable; }
        }

        /// <summary>
        /// A copy of the events received, that follows the log on the calling thread's dispatcher.
        /// </summary>
        public DispatchedBulkObservableCollection<LogEvent> GetEventsDispatchedCopy()
        {
            lock (_EventsLock)
            {
                return _Events.CreateDispatchedCopy(_EventsLock);
            }
        }

        /// <summary>
        /// The sensor answered a reset of its log: when it was done, the events held go.
        /// </summary>
        public void OnLogReset(bool isCleared)
        {
            if (isCleared)
            {
                lock (_EventsLock)
                {
                    _Events.Clear();
                }
            }
            var handler = LogCleared;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Takes the sensor's hour count and time since boot (ticks at ticksPerSecond).
        /// </summary>
        internal void UpdateSystemTime(uint hourCount, uint ticks, uint ticksPerSecond)
        {
            ClockTicksPerSecond = ticksPerSecond;
            if (hourCount != _HourCount)
                HourCount = hourCount;
            TimeSpan upTime = ticksPerSecond == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds((double)ticks / ticksPerSecond);
            if (upTime != _UpTime)
                UpTime = upTime;
        }

        public void StopService(bool isAborted)
        {
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
