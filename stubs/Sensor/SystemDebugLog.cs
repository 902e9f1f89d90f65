// Stand-in for the sensor device: its system debug log. It logs what happens to the sensor (a
// client connecting, a command it refuses, a reboot, a configuration reset, a reset of the log)
// with its boot count, hour count and the time since it booted, holds the events until the log
// is reset, and writes them as the lines of a saved log (.slg): the header ("H"), the event
// table ("T", event ID and caption key) and the events ("E"), tab-separated and escaped.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SensorStandIn
{
    public class SystemDebugLog
    {
        public const uint CONNECTION = 1;
        public const uint COMMAND_FAILED = 2;
        public const uint REBOOT = 3;
        public const uint CONFIGURATION_RESET = 4;
        public const uint LOG_RESET = 5;

        // By event ID: its caption and category (keys of the program's texts).
        private static readonly string[] Captions =
        {
            "", "IDS_SystemLog_Event_Connection", "IDS_SystemLog_Event_CommandFailed", "IDS_SystemLog_Event_Reboot",
            "IDS_SystemLog_Event_ConfigurationReset", "IDS_SystemLog_Event_LogReset",
        };
        private static readonly string[] Categories =
        {
            "", "IDS_PrintSpec_Event_DebugInfo", "IDS_PrintSpec_Event_Error", "IDS_PrintSpec_Event_Boot",
            "IDS_PrintSpec_Event_Warning", "IDS_PrintSpec_Event_DebugInfo",
        };

        private readonly SensorState _State;
        private readonly Stopwatch _SinceBoot = Stopwatch.StartNew();
        private readonly object _Lock = new object();
        private int _Logged;

        /// <param name="state">The sensor's values, for its boot count and hour count.</param>
        public SystemDebugLog(SensorState state)
        {
            _State = state;
        }

        /// <summary>
        /// The events held, as their "E" lines, named by their number in the order logged; each
        /// new one raises Changed.
        /// </summary>
        public SensorState Events { get; } = new SensorState();

        public void Log(uint id, string data)
        {
            lock (_Lock)
                Events.Set((++_Logged).ToString("D10", CultureInfo.InvariantCulture),
                           Line("E", Value("Sensor.Info.BootCount"), Value("Sensor.Info.HourCount"), Ticks(), Categories[id], "Unassigned",
                                Text(id), "0", "Unassigned", "", "Sensor", Captions[id], data));
        }

        /// <summary>The sensor booted again: its time since boot starts over, and the boot is logged.</summary>
        public void Rebooted()
        {
            _SinceBoot.Restart();
            Log(REBOOT, "");
        }

        /// <summary>Empties the log, which then holds the record of its reset.</summary>
        public void Reset()
        {
            Events.Clear();
            Log(LOG_RESET, "");
        }

        /// <summary>The header and the event table, then the given "E" lines, as UTF-8.</summary>
        public byte[] Lines(IEnumerable<string> events)
        {
            StringBuilder lines = new StringBuilder();
            lines.Append(Line("H", "UpTime", Ticks())).Append(Line("H", "HourCount", Value("Sensor.Info.HourCount")))
                 .Append(Line("H", "BootNumber", Value("Sensor.Info.BootCount")));
            for (uint id = 1; id < Captions.Length; id++)
                lines.Append(Line("T", Text(id), Captions[id]));
            foreach (string line in events)
                lines.Append(line);
            return Encoding.UTF8.GetBytes(lines.ToString());
        }

        private string Value(string name)
        {
            string value;
            return _State.TryGet(name, out value) ? value : "0";
        }

        private string Ticks()
        {
            return _SinceBoot.Elapsed.Ticks.ToString(CultureInfo.InvariantCulture);
        }

        private static string Text(uint number)
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }

        private static string Line(params string[] fields)
        {
            return string.Join("\t", fields.Select(SessionDictionary.Escape)) + "\n";
        }
    }
}
