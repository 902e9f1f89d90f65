/*
 * Adds two tools back to back while each change to the session's tool list is held up for 100 ms,
 * then checks that the session still ends where the sensor does: the same CRC, the change set
 * capture channel connected, and the same tool types in the same order as the sensor's active
 * slot.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using BelveTor.Model;
using BelveTor.Tests.Shared;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// The change sets the sensor stand-in sends on its synchronization channel, as the program's
    /// session takes them in.
    /// </summary>
    public class ChangeSetCaptureTests : IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        [Fact]
        public void TwoToolEditsBackToBack_LeaveTheSessionsToolsAsTheSensorsSlot()
        {
            _StandIn.StartSession();
            // The sensor's active slot holds its tool type names in order, so joining them gives a
            // string like "Camera,Blob,Edge" that can be compared with the session's tools.
            Func<string> slot = () => string.Join(",", _StandIn.Sensor.Slots[_StandIn.Sensor.ActiveSlot].Value);
            string crc;
            // The tools' listeners (the program's views) take a while over each change.
            _StandIn.Session.Sensor.Inspection.Tools.CollectionChanged += (sender, e) => Thread.Sleep(100);

            _StandIn.Session.AddTool("Blob");
            _StandIn.Session.AddTool("Edge");

            StandInSession.WaitFor(() => slot() == "Camera,Blob,Edge", "the sensor to add both tools");
            Assert.True(_StandIn.State.TryGet("Sensor.Inspection.CRC", out crc));
            // The CRC is read only once both tools are in the slot, so the session matching it
            // shows it took in the state after the second edit, not just the first.
            StandInSession.WaitFor(() => _StandIn.Session.Sensor.Inspection.CRC.ToString(CultureInfo.InvariantCulture) == crc, "the session to take in the last edit");
            Assert.Equal(ChannelStateType.CONNECTED, _StandIn.Session.ChannelStatusList.Single(c => c.Name == "Change Set Capture").ChannelState);
            Assert.Equal(slot(), string.Join(",", _StandIn.Session.Sensor.Inspection.Tools.ToArray().Select(t => t.ToolTypeString)));
        }
    }
}
