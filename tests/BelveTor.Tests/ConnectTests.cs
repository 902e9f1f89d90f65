using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BelveTor.Events;
using BelveTor.Model;
using BelveTor.Services;
using BelveTor.Tests.Shared;
using Microsoft.Practices.Prism.PubSubEvents;
using SensorStandIn;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Connecting to a sensor found by discovery, along the program's path: the sensor
    /// neighborhood starts the session once the login succeeds and publishes ConnectSensorEvent
    /// when it runs; the main window then builds the sensor's context, whose screens learn of
    /// each inspection the sensor loads. (The two view models themselves are WPF's and don't run
    /// under Mono; the test makes their calls.)
    /// </summary>
    [Collection("Sensor session")]
    public class ConnectTests : IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();
        private readonly DiscoveryServer _Discovery;

        public ConnectTests()
        {
            _Discovery = new DiscoveryServer(0, _StandIn.State, _StandIn.Sensor.Users);
            _Discovery.Start();
            ServicePortAssignments.SensorDiscoveryDefaultPortNum = _Discovery.Port;
        }

        public void Dispose()
        {
            ApplicationService.Instance.StopService();
            _Discovery.Stop();
            _StandIn.Dispose();
        }

        [Fact]
        public void Connecting_PublishesTheLoadedInspection_AndAgainAfterAProductChange()
        {
            _StandIn.Sensor.Handle("EXECUTE Sensor.System.ProductChange.AddNewInspection Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionNumber=2\t"
                                   + "Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionName=Caps");
            var aggregator = new EventAggregator();
            var loaded = new List<string>();
            SensorSessionService session = ApplicationService.Instance.VESensorSessionService;
            // Stands in for the main window: each connect builds a new context on the same session
            // service, records every loaded inspection's CRC, and asks the context to publish the
            // inspection loads.
            aggregator.GetEvent<ConnectSensorEvent>().Subscribe(descriptor =>
            {
                var context = new SensorContext(session);
                context.EventAggregator.GetEvent<InspectionLoadedEvent>().Subscribe(notifier => loaded.Add(notifier.Sensor.Inspection.InspectionCRCValue.ActualValue.ToString()));
                context.PublishInspectionLoads();
            });
            // Login success starts the session, and connection success publishes
            // ConnectSensorEvent, mirroring the sensor neighborhood's wiring.
            EventHandler<BaseSensorDescriptor> loginSuccess = (sender, descriptor) => ApplicationService.Instance.StartSessionService();
            EventHandler<BaseSensorDescriptor> connectionSuccess = (sender, descriptor) => aggregator.GetEvent<ConnectSensorEvent>().Publish(descriptor);
            ApplicationService.Instance.LoginSuccess += loginSuccess;
            ApplicationService.Instance.ConnectionSuccess += connectionSuccess;
            try
            {
                using (var discovery = new SensorNeighborhoodDiscoveryService())
                {
                    SensorDescriptor found = null;
                    StandInSession.WaitFor(() => (found = discovery.DiscoveredSensors.ToArray().FirstOrDefault()) != null, "the stand-in to be discovered");

                    ApplicationService.Instance.StartService(found);
                    StandInSession.WaitFor(() => loaded.Count >= 1, "the connected sensor's inspection");
                    Assert.True(found.IsConnected);

                    // Counting before the change ensures that only a load published after
                    // ProductChange ends the wait, not the one from connecting.
                    int published = loaded.Count;
                    session.ProductChange((ushort)2);
                    StandInSession.WaitFor(() => loaded.Count > published, "the inspection after the product change");
                }
            }
            finally
            {
                // The handlers sit on the shared ApplicationService.Instance, so they are removed
                // here to keep them from firing in later tests.
                ApplicationService.Instance.LoginSuccess -= loginSuccess;
                ApplicationService.Instance.ConnectionSuccess -= connectionSuccess;
            }
        }
    }
}
