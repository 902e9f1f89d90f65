using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Values;
using BelveTor.SensorScreen.ViewModel;
using BelveTor.Tests.Shared;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The inspection's totals on the sensor screen, as the sensor stand-in counts its frames, and
    /// each tool's pass.
    /// </summary>
    [Collection("Sensor session")]
    public class InspectionTotalsTests : System.IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public InspectionTotalsTests()
        {
            // A blob tool, whose area test fails.
            _StandIn.Sensor.Handle("EXECUTE Sensor.Inspection.AddTool Sensor.Inspection.AddTool.Arguments.ToolType=10");
            _StandIn.StartSession();
        }

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        /// <summary>
        /// The pass of each tool of the inspection, as the session reads the tools again when the
        /// inspection changes (a camera added to it).
        /// </summary>
        private List<bool> ToolPassesReadAgain()
        {
            int count = _StandIn.Session.Sensor.Inspection.Tools.Count + 1;
            _StandIn.Sensor.Handle("EXECUTE Sensor.Inspection.AddTool Sensor.Inspection.AddTool.Arguments.ToolType=9");
            StandInSession.WaitFor(() => _StandIn.Session.Sensor.Inspection.Tools.Count == count, "the tools to be read again");
            return _StandIn.Session.Sensor.Inspection.Tools.Select(t => ((BooleanValue)t.GetDataValue("Sensor.Inspection.Tools.Base.Results.Pass")).ActualValue).ToList();
        }

        [Fact]
        public void Totals_CountAFailingFrameAndResetZeroesThem_AFrameInTheTestsRangePasses_WithEachTool()
        {
            InspectionResultsViewModel results = new InspectionResultsViewModel(new SensorContext(_StandIn.Session));

            _StandIn.Session.Snap();
            StandInSession.WaitFor(() => results.Failed == 1, "the failing frame to be counted");
            Assert.Equal(0, results.Passed);
            // The cameras, which have no test, pass; the blob tool fails.
            Assert.Equal(new[] { true, false, true }, ToolPassesReadAgain());

            results.ResetCommand.Execute(null);
            StandInSession.WaitFor(() => results.Failed == 0, "the totals to be reset");

            // The blob's area (0) is within the range 0 to 1000: the test and the frame pass.
            var range = (Integer32RangeValue)_StandIn.Session.Sensor.Inspection.Tools.Single(t => t.ToolTypeString == "Blob").GetDataValue("Sensor.Inspection.Tools.Blob.Tests.Area.Range");
            range.PendingValue = new Integer32Range { Lower = 0, Upper = 1000 };
            range.PushValueToServer();
            StandInSession.WaitFor(() => !range.IsRequestPending, "the range to be sent");
            _StandIn.Session.Snap();
            StandInSession.WaitFor(() => results.Passed == 1, "the passing frame to be counted");
            Assert.Equal(0, results.Failed);
            Assert.Equal(new[] { true, true, true, true }, ToolPassesReadAgain());
        }
    }
}
