using System.Linq;
using BelveTor.Model.Inspections;
using BelveTor.Results.ViewModel;
using BelveTor.Tests.Shared;
using SensorStandIn;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The tool results the sensor screen shows for an inspection holding a tool of every type the
    /// sensor stand-in offers.
    /// </summary>
    [Collection("Sensor session")]
    public class ToolResultsTests : System.IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();
        private readonly string[] _ToolTypes;

        public ToolResultsTests()
        {
            string toolTypes;
            Assert.True(_StandIn.State.TryGet("Sensor.System.AvailableTools", out toolTypes));
            _ToolTypes = toolTypes.Split(',');
            foreach (string toolType in _ToolTypes)
                _StandIn.Sensor.Handle("EXECUTE Sensor.Inspection.AddTool Sensor.Inspection.AddTool.Arguments.ToolType=" + toolType);
            _StandIn.StartSession();
        }

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        /// <summary>
        /// Each tool's row, as the load of the inspection builds it (OnInspectionLoaded builds the
        /// inspection's row first, whose data export viewer holds WPF fields Mono can't load; the
        /// tools' rows are AppendTool's). Mono can't build the rows of some tool types either: their
        /// details call the grid's selection handler, which draws with WPF brushes, as they are
        /// filled (Blob, Edge, Match, Object), or their result text goes through LanguageConverter,
        /// a WPF value converter (Logic, Measure).
        /// </summary>
        [Fact]
        public void AppendTool_GivesEachToolTypeItsResultsAndDetails()
        {
            string[] wpfRows = { "Blob", "Edge", "Match", "Object", "Logic", "Measure" };
            ToolResultsViewModel results = new ToolResultsViewModel(new SensorContext(_StandIn.Session));

            foreach (Tool tool in _StandIn.Session.Sensor.Inspection.Tools.Where(t => !wpfRows.Contains(t.ToolTypeString)))
                results.AppendTool(tool);

            // The camera the inspection starts with and one tool of each type.
            Assert.Equal(new[] { "Camera" }.Concat(_ToolTypes.Select(SessionDictionary.ToolTypeName)).Where(t => !wpfRows.Contains(t)),
                results.ToolResults.Select(r => r.ToolTypeString));
            foreach (ToolResult row in results.ToolResults)
                Assert.NotNull(typeof(ToolResult).GetProperty(row.ToolTypeString + "Details").GetValue(row));
        }
    }
}
