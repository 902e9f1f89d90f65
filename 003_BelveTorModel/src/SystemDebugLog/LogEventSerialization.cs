using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model.Values;
using BelveTor.Networking;

namespace BelveTor.Model.SystemDebugLog
{
    /// <summary>
    /// A system debug log saved to a file: UTF-8 text, one line each, fields separated by tabs
    /// and escaped as ValueText does. First the header ("H", name, value), then the sensor's event
    /// table ("T", event ID, caption key), then the events ("E", then the fields of LogEvent).
    /// The sensor sends its log on its system debug log channel in the same lines.
    /// </summary>
    public static class LogEventSerialization
    {
        /// <summary>
        /// The sensor and time a log was saved from.
        /// </summary>
        public class Header
        {
            public TimeSpan UpTime { get; set; }

            public uint HourCount { get; set; }

            public uint BootNumber { get; set; }

            public uint ClockTicksPerSecond { get; set; }

            public DateTime SaveTime { get; set; }

            public IPv4Address IPAddress { get; set; }

            public string SensorName { get; set; }

            public MACAddress MACAddress { get; set; }

            /// <summary>
            /// The unique ID of the device dictionary the events were read with.
            /// </summary>
            public string DictionaryUniqueID { get; set; }
        }

        public static void Export(string filename, Header header, IDictionary<uint, TextKey> eventTable, IEnumerable<LogEvent> events, string dictionaryUniqueID)
        {
            using (var writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
            {
                WriteLine(writer, "H", "UpTime", header.UpTime.Ticks.ToString(CultureInfo.InvariantCulture));
                WriteLine(writer, "H", "HourCount", header.HourCount.ToString(CultureInfo.InvariantCulture));
                WriteLine(writer, "H", "BootNumber", header.BootNumber.ToString(CultureInfo.InvariantCulture));
                WriteLine(writer, "H", "ClockTicksPerSecond", header.ClockTicksPerSecond.ToString(CultureInfo.InvariantCulture));
                WriteLine(writer, "H", "SaveTime", header.SaveTime.ToString("o", CultureInfo.InvariantCulture));
                WriteLine(writer, "H", "IPAddress", header.IPAddress == null ? "" : header.IPAddress.Text);
                WriteLine(writer, "H", "SensorName", header.SensorName ?? "");
                WriteLine(writer, "H", "MACAddress", header.MACAddress == null ? "" : header.MACAddress.Text);
                WriteLine(writer, "H", "Dictionary", dictionaryUniqueID ?? "");
                foreach (KeyValuePair<uint, TextKey> entry in eventTable)
                {
                    WriteLine(writer, "T", entry.Key.ToString(CultureInfo.InvariantCulture), entry.Value.ToString());
                }
                foreach (LogEvent e in events)
                {
                    WriteLine(writer, "E", e.BootNumber.ToString(CultureInfo.InvariantCulture), e.HourCount.ToString(CultureInfo.InvariantCulture),
                        e.Timestamp.Ticks.ToString(CultureInfo.InvariantCulture), e.CategoryTextKey.ToString(), e.SourceTextKey.ToString(),
                        e.ID.ToString(CultureInfo.InvariantCulture), e.SlotNumber.ToString(CultureInfo.InvariantCulture), e.ToolTypeTextKey.ToString(),
                        e.ToolName ?? "", e.Module ?? "", e.CaptionTextKey.ToString(), e.Data ?? "");
                }
            }
        }

        /// <summary>
        /// Reads a saved log. The dictionary it was saved with is looked up by its unique ID; a
        /// file whose dictionary is not known can't be read, and throws InvalidDataException.
        /// </summary>
        public static void Import(string filename, Func<string, BelveTor.Model.Dictionary.DeviceDictionary> lookupDictionary, out List<LogEvent> events, out Header header)
        {
            header = new Header();
            events = new List<LogEvent>();
            Read(File.ReadAllLines(filename, Encoding.UTF8), header, new Dictionary<uint, TextKey>(), events);
            if (lookupDictionary(header.DictionaryUniqueID) == null)
            {
                throw new InvalidDataException("No device dictionary " + header.DictionaryUniqueID + " for " + filename);
            }
        }

        /// <summary>
        /// Reads lines of a log, from a file or as the sensor sends them on its system debug log
        /// channel: the header fields they hold into header, the event table entries into
        /// eventTable, and their events onto events.
        /// </summary>
        public static void Read(IEnumerable<string> lines, Header header, IDictionary<uint, TextKey> eventTable, List<LogEvent> events)
        {
            foreach (string line in lines)
            {
                string[] fields = line.Split('\t').Select(ValueText.Unescape).ToArray();
                if (fields[0] == "H" && fields.Length == 3)
                {
                    ReadHeaderField(header, fields[1], fields[2]);
                }
                else if (fields[0] == "T" && fields.Length == 3)
                {
                    eventTable[uint.Parse(fields[1], CultureInfo.InvariantCulture)] = ParseTextKey(fields[2]);
                }
                else if (fields[0] == "E" && fields.Length == 13)
                {
                    events.Add(new LogEvent
                    {
                        BootNumber = uint.Parse(fields[1], CultureInfo.InvariantCulture),
                        HourCount = uint.Parse(fields[2], CultureInfo.InvariantCulture),
                        Timestamp = new TimeSpan(long.Parse(fields[3], CultureInfo.InvariantCulture)),
                        CategoryTextKey = ParseTextKey(fields[4]),
                        SourceTextKey = ParseTextKey(fields[5]),
                        ID = uint.Parse(fields[6], CultureInfo.InvariantCulture),
                        SlotNumber = int.Parse(fields[7], CultureInfo.InvariantCulture),
                        ToolTypeTextKey = ParseTextKey(fields[8]),
                        ToolName = fields[9],
                        Module = fields[10],
                        CaptionTextKey = ParseTextKey(fields[11]),
                        Data = fields[12],
                    });
                }
            }
        }

        private static void ReadHeaderField(Header header, string name, string value)
        {
            IPv4Address address;
            switch (name)
            {
                case "UpTime": header.UpTime = new TimeSpan(long.Parse(value, CultureInfo.InvariantCulture)); break;
                case "HourCount": header.HourCount = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "BootNumber": header.BootNumber = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "ClockTicksPerSecond": header.ClockTicksPerSecond = uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "SaveTime": header.SaveTime = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                case "IPAddress": header.IPAddress = IPv4Address.TryParse(value, out address) ? address : null; break;
                case "SensorName": header.SensorName = value; break;
                case "MACAddress": header.MACAddress = value.Length == 0 ? null : MACAddress.FromString(value); break;
                case "Dictionary": header.DictionaryUniqueID = value; break;
            }
        }

        private static TextKey ParseTextKey(string name)
        {
            TextKey key;
            return Enum.TryParse(name, out key) ? key : TextKey.Unassigned;
        }

        private static void WriteLine(TextWriter writer, params string[] fields)
        {
            writer.WriteLine(string.Join("\t", fields.Select(ValueText.Escape)));
        }
    }
}
