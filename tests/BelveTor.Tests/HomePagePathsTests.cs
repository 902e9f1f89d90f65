using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BelveTor.Common.Collections;
using BelveTor.Model;
using BelveTor.SensorNeighborhood;
using BelveTor.Services;
using BelveTor.Tests.Shared;
using SensorStandIn;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The home page's paths past finding a sensor: its edit dialog, the login before it, an
    /// aborted start and the favorites. (The view model that opens the dialogs is WPF's; the tests
    /// run the parts that decide.)
    /// </summary>
    [Collection("Sensor session")]
    public class HomePagePathsTests : IDisposable
    {
        private readonly SessionCommandHandler _Sensor;
        private readonly DiscoveryServer _Discovery;
        private readonly SensorNeighborhoodDiscoveryService _Neighborhood;

        public HomePagePathsTests()
        {
            var state = new SensorState();
            // The handler's user table is shared with the discovery server, so users added in a
            // test are the ones the login checks.
            _Sensor = new SessionCommandHandler(state);
            _Discovery = new DiscoveryServer(0, state, _Sensor.Users);
            _Discovery.Start();
            ServicePortAssignments.SensorDiscoveryDefaultPortNum = _Discovery.Port;
            _Neighborhood = new SensorNeighborhoodDiscoveryService();
        }

        public void Dispose()
        {
            // The neighborhood is disposed before the discovery server stops.
            _Neighborhood.Dispose();
            _Discovery.Stop();
        }

        private SensorDescriptor Found()
        {
            SensorDescriptor found = null;
            // Polls until the neighborhood lists a sensor and returns the first one.
            StandInSession.WaitFor(() => (found = _Neighborhood.DiscoveredSensors.ToArray().FirstOrDefault()) != null, "the stand-in to be discovered");
            return found;
        }

        [Fact]
        public void ALoginReply_MatchesTheFoundSensorsMAC()
        {
            // Added after discovery has started, but before the login is sent.
            _Sensor.Users["admin"] = "pw";
            SensorDescriptor found = Found();
            SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs reply = null;
            // The handler keeps the last reply; the wait below ends once any reply has come.
            _Neighborhood.LoginResponseReceived += (s, e) => reply = (SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs)e;

            _Neighborhood.UserLoginViaUDP(found, "admin", "pw", 869);
            StandInSession.WaitFor(() => reply != null, "the login reply");

            Assert.True(reply.MacAddress == found.MACAddress);
        }

        [Fact]
        public void AStartTheSensorAborts_GivesItsReason()
        {
            using (var standIn = new StandInSession())
            {
                // A command port that drops the connection it takes.
                var dropping = new TcpListener(IPAddress.Loopback, 0);
                dropping.Start();
                dropping.BeginAcceptSocket(accepted => dropping.EndAcceptSocket(accepted).Close(), null);
                ServicePortAssignments.GUICommandChannel = ((IPEndPoint)dropping.LocalEndpoint).Port;
                string reason = null;
                // Registered before StartService, so the abort's reason is caught whenever it
                // comes.
                SessionStartWatch.WhenAborted(standIn.Session, r => reason = r);

                standIn.Session.StartService(standIn.Descriptor);

                StandInSession.WaitFor(() => reason != null, "the aborted start");
                dropping.Stop();
                // The reason is expected to name the command channel first.
                Assert.StartsWith("Command channel", reason);
            }
        }

        [Fact]
        public void Favorites_AreSavedWhereNoFolderIsYet()
        {
            // A random name under the temporary folder, so the folder does not exist when the
            // auto-saver is created.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                var groups = new BulkObservableCollection<SensorFavoriteGroup>();
                new FavoritesAutoSave(groups, Path.Combine(folder, "Favorites.xml"));

                // Adding an empty group is enough to cause a save, and the file is then read back
                // from the new folder.
                groups.Add(new SensorFavoriteGroup("Line 1"));

                Assert.Equal("Line 1", new SerializedFavoritesList(Path.Combine(folder, "Favorites.xml")).GetFavorites().Single().Name);
            }
            finally
            {
                // The folder exists only if the save created it, so it is deleted only then.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
