using System.Linq;
using BelveTor.Model.IndustrialProtocols;
using BelveTor.Model.Values;
using BelveTor.SystemSettings.ViewModel;
using BelveTor.Tests.Shared;
using Xunit;
using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTor.Tests
{
    /// <summary>
    /// The data export map as its settings screen edits it, against the sensor stand-in.
    /// </summary>
    [Collection("Sensor session")]
    public class ExportMapsViewTests : System.IDisposable
    {
        private const string MAP = "Sensor.Communications.Channels.DataExport.Map";
        private readonly StandInSession _StandIn = new StandInSession();

        /// <summary>The sensor's data export map holds one entry.</summary>
        public ExportMapsViewTests()
        {
            // Set before StartSession, so the session reads a map holding one Float entry when it
            // connects.
            _StandIn.State.Set(MAP, ValueText.ToHex(MapEntry.WriteAll(new[] { new MapEntry(ChannelDataType.Float, 0, 0, null, 0, 0, 1, 0, 0, 0, 4) })));
            _StandIn.StartSession();
        }

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        [Fact]
        public void DataExport_AResultPickedForARowReachesTheSensorsMap()
        {
            var session = _StandIn.Session;
            int pass = session.Sensor.Inspection.InspectionPass.NumericID;
            var row = new DataExportMapEntryVM(session, 0, session.DataExportMap.Entries[0]);

            // Picks element 1 of the inspection's pass result for row 0.
            row.CurrentResultValue = new ResultValue { ObjectId = (uint)pass, ArrayIndex = 1 };

            string map = null;
            // Decodes the hex map on each poll until its entries' object ids are exactly the pass
            // id.
            StandInSession.WaitFor(() => _StandIn.State.TryGet(MAP, out map) &&
                                         MapEntry.ReadAll(ValueText.FromHex(map)).Select(e => e.ObjectID).SequenceEqual(new[] { (uint)pass }), "the picked result in the sensor's map");
            // The entry started as Float; picking the pass result is expected to turn it into
            // Unsigned8.
            Assert.Equal(ChannelDataType.Unsigned8, MapEntry.ReadAll(ValueText.FromHex(map))[0].DataType);
            // The session must reach the same single entry through its own copy of the map.
            StandInSession.WaitFor(() => session.DataExportMap.Entries.Single().ObjectID == pass, "the session to read the map back");
        }
    }
}
