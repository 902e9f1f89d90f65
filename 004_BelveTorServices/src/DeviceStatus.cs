/*
 * Splits each status block into a name-to-text dictionary, reads the known names as unsigned
 * numbers, and stores each one in its property. PropertyChanged is raised only for properties
 * whose value differs from the stored one, so listeners hear about changes and not about every
 * update. Update is the only way values change, and it runs wholly on the caller's thread, so
 * every event it raises comes from that thread. A name left out of an update reads as 0 and resets
 * its property, raising a change if the old value was not 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BelveTor.Services
{
    /// <summary>
    /// The sensor's live status as its device status channel last reported it, as UTF-8
    /// "name=value" lines: the loaded inspection's slot and CRC and the count of changes to its
    /// inspection directory.
    /// </summary>
    public class DeviceStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the status names Update looks up. Any other name in the block is parsed but
        /// ignored.
        /// </summary>
        public const string ACTIVE_INSPECTION_SLOT_NUMBER = "Sensor.Inspection.Inputs.Number";
        public const string ACTIVE_INSPECTION_CRC = "Sensor.Inspection.CRC";
        public const string INSPECTION_DIRECTORY_CHANGE_COUNT = "Sensor.System.ProductChange.DirectoryChangeCount";
        public const string TOTAL_PASSED = "Sensor.Inspection.History.Totals.Passed";
        public const string TOTAL_FAILED = "Sensor.Inspection.History.Totals.Failed";
        public const string TOTAL_MISSED_TRIGGERS = "Sensor.Inspection.History.Totals.MissedTriggers";
        public const string UNTRIGGERED_CHANGES_PENDING = "Sensor.Inspection.UntriggeredChangesPending";
        public const string INSPECTION_LOG_INCOMING_QUEUE_SIZE_BYTES = "Sensor.InspectionLogs.IncomingQueueSizeBytes";
        public const string KICKOFF_REASON = "Sensor.System.KickoffReason";
        public const string INDUSTRIAL_PROTOCOL_CUSTOM_STRING = "Sensor.Communications.Channels.IndustrialEthernet.CustomString";
        public const string DEVICE_HOUR_COUNT = "Sensor.Info.HourCount";
        public const string LIVE_GLOBAL_CRC = "Sensor.Info.GlobalCRC";
        public const string DEVICE_UPTIME_TICKS = "Sensor.Info.Uptime.Ticks";
        public const string DEVICE_UPTIME_DIVISOR = "Sensor.Info.Uptime.TicksPerSecond";
        public const string CALIBRATION_STATE = "Sensor.System.Calibration.State";

        /// <summary>
        /// Update writes these by ref through SetField, so each gets the same compare-then-notify
        /// step. The queue size is held as uint and widened to long by its getter, which can
        /// represent any uint.
        /// </summary>
        private uint _TotalPassed, _TotalFailed, _TotalMissedTriggers, _InspectionLogIncomingQueueSizeBytes, _UntriggeredChangesPending, _KickoffReason;
        private uint _CalibrationState;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised after ActiveInspectionCRC changes: the active inspection was edited or replaced.</summary>
        public event EventHandler ActiveInspectionCRCChanged;

        public ushort ActiveInspectionSlotNumber { get; private set; }

        public uint ActiveInspectionCRC { get; private set; }

        /// <summary>
        /// The custom string an industrial protocol client last wrote, as its characters' bytes.
        /// </summary>
        public byte[] IndustrialProtocolCustomString { get; private set; } = new byte[0];

        /// <summary>
        /// These are written only by Update and read through getter-only properties.
        /// </summary>
        private uint _DeviceHourCount, _LiveGlobalCRC, _DeviceUpTimeTicks, _DeviceUpTimeDivisor;

        public uint DeviceHourCount { get { return _DeviceHourCount; } }

        public uint LiveGlobalCRC { get { return _LiveGlobalCRC; } }

        /// <summary>
        /// The time since the sensor booted, in clock ticks of DeviceUpTimeDivisor per second.
        /// </summary>
        public uint DeviceUpTimeTicks { get { return _DeviceUpTimeTicks; } }

        public uint DeviceUpTimeDivisor { get { return _DeviceUpTimeDivisor; } }

        public uint InspectionDirectoryChangeCount { get; private set; }

        /// <summary>The parts the sensor passed, failed, and the triggers it missed, since its counters were reset.</summary>
        public uint TotalPassed
        {
            get { return _TotalPassed; }
        }

        public uint TotalFailed
        {
            get { return _TotalFailed; }
        }

        public uint TotalMissedTriggers
        {
            get { return _TotalMissedTriggers; }
        }

        /// <summary>
        /// Set while changes made to the inspection wait for a trigger to show in its results.
        /// </summary>
        public bool UntriggeredChangesPending
        {
            // Any value other than 0 reads as true, so a change from 1 to 2 raises PropertyChanged
            // even though this property stays true.
            get { return _UntriggeredChangesPending != 0; }
        }

        /// <summary>Why the sensor is ending this client's connection (KickoffReasonType); 0 while it is not.</summary>
        public uint KickoffReason
        {
            get { return _KickoffReason; }
        }

        /// <summary>Where the sensor is in a calibration (a SensorCalibrationState).</summary>
        public uint CalibrationState
        {
            get { return _CalibrationState; }
        }

        /// <summary>The bytes of the inspection logs the sensor holds, waiting to be published.</summary>
        public long InspectionLogIncomingQueueSizeBytes
        {
            get { return _InspectionLogIncomingQueueSizeBytes; }
        }

        /// <summary>
        /// Reads one status update; each field that changed raises PropertyChanged.
        /// </summary>
        public void Update(BinaryReader reader, int lengthBytes)
        {
            // When a name appears twice, the later line wins: "A=1\nA=2" keeps "2".
            Dictionary<string, string> status = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(reader.ReadBytes(lengthBytes)).Split('\n'))
            {
                // Requiring split > 0 skips lines with no '=' and lines with an empty name. The
                // value is everything after the first '=', so "X=a=b" gives "a=b". A trailing '\r'
                // stays in the value, but NumberStyles.Integer in Field allows trailing white
                // space, so the number still parses.
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    status[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
            // These three are read here but stored last, after the counters. As a result,
            // ActiveInspectionCRCChanged handlers see counters already updated from this block.
            ushort slotNumber = (ushort)Field(status, ACTIVE_INSPECTION_SLOT_NUMBER);
            uint crc = Field(status, ACTIVE_INSPECTION_CRC);
            uint directoryChangeCount = Field(status, INSPECTION_DIRECTORY_CHANGE_COUNT);
            // A name missing from this block gives 0, which resets a nonzero counter and raises
            // its change.
            SetField(ref _TotalPassed, Field(status, TOTAL_PASSED), "TotalPassed");
            SetField(ref _TotalFailed, Field(status, TOTAL_FAILED), "TotalFailed");
            SetField(ref _TotalMissedTriggers, Field(status, TOTAL_MISSED_TRIGGERS), "TotalMissedTriggers");
            SetField(ref _UntriggeredChangesPending, Field(status, UNTRIGGERED_CHANGES_PENDING), "UntriggeredChangesPending");
            SetField(ref _KickoffReason, Field(status, KICKOFF_REASON), "KickoffReason");
            SetField(ref _CalibrationState, Field(status, CALIBRATION_STATE), "CalibrationState");
            SetField(ref _InspectionLogIncomingQueueSizeBytes, Field(status, INSPECTION_LOG_INCOMING_QUEUE_SIZE_BYTES), "InspectionLogIncomingQueueSizeBytes");
            SetField(ref _DeviceHourCount, Field(status, DEVICE_HOUR_COUNT), "DeviceHourCount");
            SetField(ref _LiveGlobalCRC, Field(status, LIVE_GLOBAL_CRC), "LiveGlobalCRC");
            SetField(ref _DeviceUpTimeTicks, Field(status, DEVICE_UPTIME_TICKS), "DeviceUpTimeTicks");
            SetField(ref _DeviceUpTimeDivisor, Field(status, DEVICE_UPTIME_DIVISOR), "DeviceUpTimeDivisor");
            string customString;
            status.TryGetValue(INDUSTRIAL_PROTOCOL_CUSTOM_STRING, out customString);
            // A missing custom string becomes an empty array. SequenceEqual compares contents, so
            // a new array with the same bytes raises nothing, and an empty string on the first
            // update matches the initial empty array.
            byte[] customStringBytes = Encoding.UTF8.GetBytes(customString ?? string.Empty);
            if (!customStringBytes.SequenceEqual(IndustrialProtocolCustomString))
            {
                IndustrialProtocolCustomString = customStringBytes;
                FirePropertyChanged("IndustrialProtocolCustomString");
            }
            // The properties start at 0, so a first update reporting slot 0 or CRC 0 raises
            // nothing.
            if (slotNumber != ActiveInspectionSlotNumber)
            {
                ActiveInspectionSlotNumber = slotNumber;
                FirePropertyChanged("ActiveInspectionSlotNumber");
            }
            if (crc != ActiveInspectionCRC)
            {
                ActiveInspectionCRC = crc;
                // PropertyChanged is raised before ActiveInspectionCRCChanged, and both come after
                // the new CRC is stored.
                FirePropertyChanged("ActiveInspectionCRC");
                EventHandler crcChanged = ActiveInspectionCRCChanged;
                if (crcChanged != null)
                {
                    crcChanged(this, EventArgs.Empty);
                }
            }
            if (directoryChangeCount != InspectionDirectoryChangeCount)
            {
                InspectionDirectoryChangeCount = directoryChangeCount;
                FirePropertyChanged("InspectionDirectoryChangeCount");
            }
        }

        /// <summary>
        /// Stores and notifies only on a real change, which is what keeps repeated identical
        /// updates silent.
        /// </summary>
        private void SetField(ref uint field, uint value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                FirePropertyChanged(propertyName);
            }
        }

        private static uint Field(Dictionary<string, string> status, string name)
        {
            string text;
            uint value;
            // Missing names, non-numbers, negatives and values above uint.MaxValue all give 0:
            // "-1" and "4294967296" both give 0. So 0 looks the same as "not reported".
            // InvariantCulture keeps parsing the same on any machine.
            return status.TryGetValue(name, out text) && uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private void FirePropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so an unsubscribe from
            // another thread between the check and the call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
