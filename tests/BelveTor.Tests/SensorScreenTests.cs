/*
 * Parses device dictionary text through DeviceDictionaryParser and checks what its Dictionary and
 * Inspection expose. The text is tab-separated lines of name, type, value and enumeration entries.
 * The checks cover named enumeration sets, inspection values, and tools with their test summaries.
 * DeviceStatus is also fed name=value text to check which totals it reports as changed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// What the sensor screen reads from the sensor: the dictionary's named sets, the inspection's
    /// status and totals, the tools' types and tests.
    /// </summary>
    public class SensorScreenTests
    {
        /// <summary>
        /// Joins the lines with newlines, the separator every test here gives the parser.
        /// </summary>
        private static DeviceDictionaryParser Parse(params string[] lines)
        {
            return DeviceDictionaryParser.Parse(string.Join("\n", lines));
        }

        [Fact]
        public void Dictionary_GivesItsNamedSetsAndTheInspectionItsOwnValues()
        {
            DeviceDictionaryParser parser = Parse(
                "DIO_Meaning\tEnumerationSet\t\t0=Unassigned,1=Trigger",
                "Sensor.Inspection.Inputs.Name\tString\tCaps",
                "Sensor.Inspection.Results.Status\tEnumeration\t2\t0=Idle,1=Pass,2=Fail",
                "Sensor.Inspection.History.Totals.Failed\tInteger32\t7");

            Assert.Equal(new[] { "Unassigned", "Trigger" }, parser.Dictionary.GetEnumerationSet("DIO_Meaning").Select(e => e.TextID));
            // A set the text never defines gives null, not an empty set.
            Assert.Null(parser.Dictionary.GetEnumerationSet("Units"));
            Assert.Equal("Caps", parser.Inspection.InspectionName);
            // The status value 2 is shown by its entry's text, "Fail".
            Assert.Equal("Fail", parser.Inspection.InspectionStatusValue.ActualValue.TextID);
            Assert.Equal(7, parser.Inspection.HistoryTotalFailedValue.ActualValue);
        }

        [Fact]
        public void Tool_IsNumberedByTheToolTypesAndGroupsItsTestsInFours()
        {
            Tool tool = Parse(
                "Sensor.Inspection.AddTool\tCommand",
                "Sensor.Inspection.AddTool.Arguments.ToolType\tEnumeration\t9\t9=Camera,1=Area",
                "Sensor.Inspection.Tools.Area.Tests.Count.Enabled\tBoolean\t1\t\t1\tArea",
                "Sensor.Inspection.Tools.Area.Tests.Count.Range\tInteger32\t3\t\t1\tArea",
                "Sensor.Inspection.Tools.Area.Tests.Count.Outcome\tEnumeration\t0\t0=TestPassed\t1\tArea",
                "Sensor.Inspection.Tools.Area.Results.Count\tInteger32\t2\t\t1\tArea",
                "Sensor.Inspection.Tools.Area.Results.TotalArea\tInteger32\t40\t\t1\tArea").Inspection.Tools.Single();

            // The number 1 is looked up in the AddTool ToolType entries (9=Camera,1=Area) to give
            // the name Area.
            Assert.Equal(1, tool.ToolTypeInt);
            Assert.Equal("Area", tool.ToolType.TextID);
            // The first four Tests and Results lines make up the summary; TotalArea, the fifth, is
            // left out.
            Assert.Equal(new[] { "Tests.Count.Enabled", "Tests.Count.Range", "Tests.Count.Outcome", "Results.Count" },
                tool.TestSummaries.Select(v => v.TextID.Substring("Sensor.Inspection.Tools.Area.".Length)));
        }

        [Fact]
        public void DeviceStatus_ReportsEachChangedTotalOnce()
        {
            DeviceStatus status = new DeviceStatus();
            List<string> changed = new List<string>();
            status.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Update(status, "Sensor.Inspection.History.Totals.Passed=5\nSensor.Inspection.History.Totals.Failed=0\n");
            // Over both updates each total is reported once: Passed when it becomes 5 and Failed
            // when it becomes 2; the repeated Passed=5 and the first Failed=0 raise nothing.
            Update(status, "Sensor.Inspection.History.Totals.Passed=5\nSensor.Inspection.History.Totals.Failed=2\n");

            Assert.Equal(5u, status.TotalPassed);
            Assert.Equal(2u, status.TotalFailed);
            Assert.Equal(new[] { "TotalPassed", "TotalFailed" }, changed);
        }

        private static void Update(DeviceStatus status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // The byte count passed with the reader is the length of the whole UTF-8 text.
            status.Update(new BinaryReader(new MemoryStream(bytes)), bytes.Length);
        }
    }
}
