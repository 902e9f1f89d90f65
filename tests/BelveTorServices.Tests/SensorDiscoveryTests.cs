/*
 * Runs a discovery server on a free port over a fresh SensorState, points the default discovery
 * port at it, and lets a SensorNeighborhoodDiscoveryService find it. The test polls up to ten
 * seconds for the first discovered sensor and checks what it reports. It then renames the sensor
 * over UDP and waits for the name to change in that same descriptor. The finally block stops the
 * server even when an assertion throws.
 */
using System;
using System.Linq;
using System.Threading;
using BelveTor.Model;
using BelveTor.Services;
using SensorStandIn;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// The sensor neighborhood's discovery, against the stand-in's discovery port on loopback.
    /// </summary>
    public class SensorDiscoveryTests
    {
        [Fact]
        public void Discovery_FindsTheSensor_AndChangesItsProperties()
        {
            var state = new SensorState();
            var sensor = new SessionCommandHandler(state);
            var server = new DiscoveryServer(0, state, sensor.Users);
            server.Start();
            ServicePortAssignments.SensorDiscoveryDefaultPortNum = server.Port;
            try
            {
                using (var discovery = new SensorNeighborhoodDiscoveryService())
                {
                    SensorDescriptor found = null;
                    // ToArray copies the list before FirstOrDefault, so each poll reads a
                    // snapshot; the assignment inside the lambda keeps the sensor once found.
                    Assert.True(SpinWait.SpinUntil(() => (found = discovery.DiscoveredSensors.ToArray().FirstOrDefault()) != null, 10000));
                    Assert.Equal("Sensor stand-in", found.Name);
                    Assert.Equal("127.0.0.1", found.IPAddress.Text);
                    Assert.True(found.IsVESensor);
                    Assert.Equal(ConnectionStateType.Available, found.ConnectionState);

                    discovery.ChangeSensorPropertiesViaUDP(found, "Line 2", found.IPAddress, found.SubNetMask, found.GatewayAddress, 0, 0);

                    Assert.True(SpinWait.SpinUntil(() => found.Name == "Line 2", 10000));
                    // A single entry shows the rename updated the existing descriptor instead of
                    // adding a second one.
                    Assert.Single(discovery.DiscoveredSensors);
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
