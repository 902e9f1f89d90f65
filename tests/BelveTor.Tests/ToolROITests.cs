/*
 * Moves a Blob tool's region through its ToolViewModel on a StandInSession sensor, then reads the
 * region back from the sensor to check that the move was stored. The class is in the "Sensor
 * session" collection, so xUnit runs it one at a time with the other tests of that collection.
 * Each test gets its own StandInSession, which is disposed afterwards.
 */
using System.Linq;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Tests.Shared;
using BelveTor.ViewModel;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// A tool's region of interest as the image area moves it, against the sensor stand-in.
    /// </summary>
    [Collection("Sensor session")]
    public class ToolROITests : System.IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        [Fact]
        public void BlobROI_MovedIsKeptByTheSensorAndReadBack()
        {
            // The tool is added by command before StartSession, so the inspection the session
            // loads already holds it.
            _StandIn.Sensor.Handle("EXECUTE Sensor.Inspection.AddTool Sensor.Inspection.AddTool.Arguments.ToolType=10");
            _StandIn.StartSession();
            Tool blob = _StandIn.Session.Sensor.Inspection.Tools.Single(t => t.ToolTypeString == "Blob");
            ROIViewModel roi = new ToolViewModel(new SensorContext(_StandIn.Session), blob).RegionsOfInterest.Single();
            // 24 is the width the sensor gives the new tool's region.
            Assert.Equal(24, roi.ROIWidth);

            // The deferral flag is false, so the move is pushed at once. The test waits for that
            // push, then pulls and waits again, so the check below sees the value the sensor
            // stored and not the pending one.
            roi.UpdateROILocation(6, 5, 20, 10, 0, false);
            StandInSession.WaitFor(() => !roi.Parameter.IsRequestPending, "the region to be sent");
            roi.Parameter.PullValueFromServer();
            StandInSession.WaitFor(() => !roi.Parameter.IsRequestPending, "the region to be read back");

            Assert.Null(roi.Parameter.LastError);
            ROI2DValue value = Assert.IsType<ROI2DValue>(roi.Parameter);
            Assert.Equal(new[] { 6.0, 5, 20, 10 }, new[] { value.ActualValue.Corner.X, value.ActualValue.Corner.Y, value.ActualValue.Width, value.ActualValue.Height });
        }
    }
}
