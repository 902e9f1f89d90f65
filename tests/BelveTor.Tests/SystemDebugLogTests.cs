/*
 * Round-trips a system debug log through LogEventSerialization. Export writes a header and events
 * tagged with a dictionary's unique ID. Import takes a function that maps that ID to a dictionary.
 * The header fields and an event whose text holds a tab and a newline must come back unchanged,
 * and Import must throw InvalidDataException when the function finds no dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveTor.Languages;
using BelveTor.Model.Dictionary;
using BelveTor.Model.SystemDebugLog;
using BelveTor.Networking;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The system debug log saved to a file and loaded again.
    /// </summary>
    public class SystemDebugLogTests
    {
        [Fact]
        public void SavedLog_LoadsWithItsHeaderAndEvents_WhenItsDictionaryIsKnown()
        {
            // A one-line dictionary whose UniqueID tags the export.
            var dictionary = new DeviceDictionary("Sensor.Info.Name\tString\t\t", new Dictionary<string, EnumerationSet>());
            var header = new LogEventSerialization.Header
            {
                UpTime = new TimeSpan(1, 2, 3, 4),
                HourCount = 12,
                SaveTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local),
                SensorName = "Line 1",
                MACAddress = MACAddress.FromString("00:11:22:33:44:55"),
            };
            // The tool name and data hold a tab and a newline, which must survive saving and
            // loading.
            var logEvent = new LogEvent { BootNumber = 3, HourCount = 12, Timestamp = TimeSpan.FromSeconds(5), CategoryTextKey = TextKey.IDS_PrintSpec_Event_Error, ID = 42, ToolName = "Blob\t1", Data = "a=b\nc" };
            string file = Path.GetTempFileName();
            try
            {
                LogEventSerialization.Export(file, header, new Dictionary<uint, TextKey>(), new[] { logEvent }, dictionary.UniqueID);

                List<LogEvent> events;
                LogEventSerialization.Header loaded;
                // The lookup gives the dictionary only for the ID the file was exported with.
                LogEventSerialization.Import(file, id => id == dictionary.UniqueID ? dictionary : null, out events, out loaded);

                Assert.Equal(header.UpTime, loaded.UpTime);
                Assert.Equal(header.SaveTime, loaded.SaveTime);
                Assert.Equal("Line 1", loaded.SensorName);
                Assert.Equal(header.MACAddress.Text, loaded.MACAddress.Text);
                LogEvent e = Assert.Single(events);
                Assert.Equal(TextKey.IDS_PrintSpec_Event_Error, e.CategoryTextKey);
                Assert.Equal("Blob\t1", e.ToolName);
                Assert.Equal("a=b\nc", e.Data);
                Assert.Throws<InvalidDataException>(() => LogEventSerialization.Import(file, id => null, out events, out loaded));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
