using BelveTor.SensorScreen.ViewModel;
using BelveTor.Tests.Shared;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The inspection's totals on the sensor screen, as the sensor stand-in counts its frames.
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

        [Fact]
        public void Totals_CountAFailingFrameAndResetZeroesThem()
        {
            InspectionResultsViewModel results = new InspectionResultsViewModel(new SensorContext(_StandIn.Session));

            _StandIn.Session.Snap();
            StandInSession.WaitFor(() => results.Failed == 1, "the failing frame to be counted");
            Assert.Equal(0, results.Passed);

            results.ResetCommand.Execute(null);
            StandInSession.WaitFor(() => results.Failed == 0, "the totals to be reset");
        }
    }
}
