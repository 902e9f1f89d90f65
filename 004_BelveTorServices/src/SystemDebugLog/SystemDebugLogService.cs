using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.SystemDebugLog;

namespace BelveTor.Services.SystemDebugLog
{
    /// <summary>
    /// The sensor's system debug log, received on its system debug log channel: the events the
    /// sensor holds when the channel connects, then each new one, as lines of a saved log (see
    /// LogEventSerialization) with the log's header and event table.
    /// </summary>
    public class SystemDebugLogService : PortServiceBase<SensorCapturePort>, INotifyPropertyChanged
    {
        private readonly ReceiveBuffer _ReceiveBuffer = new ReceiveBuffer(SensorPortConstants.DEBUG_LOG_PORT_RX_BUFFER_SIZE);
        private readonly LogEventSerialization.Header _Header = new LogEventSerialization.Header();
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

        public SystemDebugLogService()
            : base("System Debug Log", new SensorCapturePort("System Debug Log", ErrorLocationType.SCOPE_APP, Scope.SystemDebugLogChannel,
                                                             SensorPortConstants.DEBUG_LOG_PORT_TX_BUFFER_SIZE,
                                                             SensorPortConstants.DEBUG_LOG_PORT_RX_BUFFER_SIZE),
                   () => ServicePortAssignments.SystemDebugLogChannel)
        {
            _Port.CaptureEvent += OnCaptureEvent;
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

        /// <summary>
        /// The sensor sends the events it holds on connecting: they replace those received before.
        /// </summary>
        protected override void OnConnected()
        {
            lock (_EventsLock)
            {
                _Events.Clear();
            }
            _Port.BeginReceive(_ReceiveBuffer);
        }

        /// <summary>
        /// Takes the lines of one packet: the log's header and event table, and its events (debug
        /// information events only while CollectDebugLogEvents).
        /// </summary>
        private void OnCaptureEvent(object sender, CapturePortEventArgs e)
        {
            string[] lines = Encoding.UTF8.GetString(e.ReceiveBuffer.Buffer, 0, e.ReceiveBuffer.BytesReceived).Split('\n');
            var events = new List<LogEvent>();
            LogEventSerialization.Read(lines, _Header, _EventTable, events);
            if (!CollectDebugLogEvents)
            {
                events.RemoveAll(logEvent => logEvent.CategoryTextKey == TextKey.IDS_PrintSpec_Event_DebugInfo);
            }
            lock (_EventsLock)
            {
                _Events.AddRange(events);
            }
            BootNumber = _Header.BootNumber;
            if (_Header.HourCount != _HourCount)
                HourCount = _Header.HourCount;
            if (_Header.UpTime != _UpTime)
                UpTime = _Header.UpTime;
            // The next packet is received once this one is taken: two packets taken at once would
            // change the header and the event table together.
            _Port.BeginReceive(_ReceiveBuffer);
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
