/*
 * Checks the session's IndustrialEthernetMap on a StandInSession: UpdateEntry edits the map,
 * ToSensor sends it, and the session takes the sensor's map back. The first test checks that the
 * session keeps the same map object after that round trip, so a screen subscribed to the object
 * still sees later changes. The second checks that after the session is stopped and restarted, the
 * new session's map reaches the sensor's state.
 */
using System;
using System.Linq;
using System.Threading;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;
using BelveTor.Tests.Shared;
using Xunit;
using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// The industrial protocol map the session holds, edited and applied to the sensor stand-in.
    /// </summary>
    public class IndustrialEthernetMapTests : IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        private static MapEntry Entry(uint start, uint objectID)
        {
            // Only the start and the object id vary; every other field is fixed.
            return new MapEntry(ChannelDataType.int16_t, start, 10, "Blob1", 1, objectID, 1, 0, 0, 0, 2);
        }

        [Fact]
        public void ApplyingAChangedMap_KeepsTheMapTheScreenListensTo()
        {
            _StandIn.StartSession();
            IndustrialEthernetMap map = _StandIn.Session.IndustrialEthernetMap;
            bool shownChanged = false;
            // As the industrial protocols screen, which listens to the map it found when it opened.
            map.PropertyChanged += (sender, e) => shownChanged = ((IndustrialEthernetMap)sender).IsMapChanged;
            int taken = 0;
            map.UpdateEntry(Entry(0, 30));
            // Subscribed after the edit, so taken counts only the session's map updates that
            // follow ToSensor.
            _StandIn.Session.PropertyChanged += (sender, e) => { if (e.PropertyName == "IndustrialEthernetMap") Interlocked.Increment(ref taken); };

            map.ToSensor();
            // Waits for both the session's notice and the end of the pending request, so the map
            // has been fully taken in.
            StandInSession.WaitFor(() => taken > 0 && !_StandIn.Session.IndustrialEthernetMapDataValue.IsRequestPending, "the session to take in the sensor's map");

            // Still the same object, refreshed in place, and it holds the entry edited before.
            Assert.Same(map, _StandIn.Session.IndustrialEthernetMap);
            Assert.Equal(new uint[] { 30 }, map.FlexMapEntries.Select(e => e.ObjectID));
            // An edit made through the session's property is seen by the handler on the old
            // object, which now reports IsMapChanged.
            _StandIn.Session.IndustrialEthernetMap.UpdateEntry(Entry(2, 40));
            Assert.True(shownChanged);
        }

        [Fact]
        public void TheNextSessionsMap_IsAppliedToTheSensor()
        {
            _StandIn.StartSession();
            // Stopping and starting again gives a second session on the same sensor.
            _StandIn.Session.StopService();
            _StandIn.StartSession();
            IndustrialEthernetMap map = _StandIn.Session.IndustrialEthernetMap;

            map.UpdateEntry(Entry(0, 30));
            map.ToSensor();

            // The sensor holds the map as the hex text of MapData; the test waits until that text
            // matches.
            StandInSession.WaitFor(() => _StandIn.State.TryGet("Sensor.Communications.Channels.IndustrialEthernet.Map", out string applied) && applied == ValueText.ToHex(map.MapData),
                                   "the sensor to take the map");
        }
    }
}
