using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Networking;
using BelveTor.Services;
using SensorStandIn;
using Xunit;

namespace BelveTor.Tests.Shared
{
    /// <summary>
    /// The program's sensor session against the sensor stand-in on loopback: the stand-in's ports
    /// start on free port numbers, the session's channels are pointed at them, and StartSession
    /// starts the session as the program does.
    /// </summary>
    public class StandInSession : IDisposable
    {
        public const int WAIT_MSEC = 30000;

        public readonly SensorState State = new SensorState();
        public readonly SessionCommandHandler Sensor;
        public readonly CapturePortServer Capture = new CapturePortServer(0) { TriggerEvent = new AutoResetEvent(false) };
        public readonly SensorSessionService Session = ApplicationService.Instance.VESensorSessionService;
        public readonly BaseSensorDescriptor Descriptor = new BaseSensorDescriptor
        {
            IPAddress = new IPv4Address(BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0)),
        };
        private readonly List<PortServer> _Servers = new List<PortServer>();

        public StandInSession()
        {
            Sensor = new SessionCommandHandler(State);
            Sensor.Triggered += () => Capture.TriggerEvent.Set();
            Capture.Inspect = Sensor.Inspect;
            Capture.Log = Sensor.InspectionLog;
            ServicePortAssignments.GUICommandChannel = Start(new CommandPortServer(0, Sensor));
            ServicePortAssignments.MaintenanceChannel = Start(new CommandPortServer(0, Sensor));
            ServicePortAssignments.LiveDeviceStatusChannel = Start(new DeviceStatusPortServer(0, Sensor.DeviceStatus));
            ServicePortAssignments.ChangeSetChannel = Start(new SynchronizationPortServer(0, State));
            ServicePortAssignments.LiveInspectionCaptureChannel = Start(Capture);
            ServicePortAssignments.BackgroundInspectionCaptureChannel = Start(new CapturePortServer(0) { TriggerEvent = new AutoResetEvent(false) });
            ServicePortAssignments.InspectionLogsCaptureChannel = Start(new InspectionLogPortServer(0, Sensor.InspectionLog));
            ServicePortAssignments.SystemDebugLogChannel = Start(new SystemDebugLogPortServer(0, Sensor.DebugLog));
            EmulateFrameworkPingCancel();
        }

        /// <summary>
        /// On .NET Framework, Ping.SendAsyncCancel returns when no ping is pending; Mono's throws
        /// InvalidOperationException, which would stop StartService and StopService at their
        /// first line. Under Mono the session's pinger is given a pending cancellation, so both
        /// run as on the Framework; StartService then opens the command channel without the
        /// ping, its path when a ping can't be sent.
        /// </summary>
        private void EmulateFrameworkPingCancel()
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            Ping pinger = (Ping)typeof(SensorSessionService).GetField("_SensorPinger", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Session);
            FieldInfo pending = typeof(Ping).GetField("cts", BindingFlags.NonPublic | BindingFlags.Instance);
            if (pending.GetValue(pinger) == null)
                pending.SetValue(pinger, new CancellationTokenSource());
        }

        public int Start(PortServer server)
        {
            server.Start();
            _Servers.Add(server);
            return server.Port;
        }

        public void Dispose()
        {
            Session.StopService();
            foreach (PortServer server in _Servers)
                server.Stop();
        }

        public void StartSession()
        {
            Session.StartService(Descriptor);
            Assert.True(SpinWait.SpinUntil(() => Session.ServiceState == ServiceStateType.SERVICE_RUNNING, WAIT_MSEC), Session.ServiceStatusInfo);
            int[] standInPorts = _Servers.Select(server => server.Port).ToArray();
            bool connected = SpinWait.SpinUntil(() => Session.ChannelStatusList.Where(c => standInPorts.Contains(c.PortNumber)).All(c => c.ChannelState == ChannelStateType.CONNECTED), WAIT_MSEC);
            Assert.True(connected, "Timed out waiting for the session's channels to connect: " +
                                   string.Join(", ", Session.ChannelStatusList.Select(c => c.Name + " " + c.PortNumber + " " + c.ChannelState)));
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(SpinWait.SpinUntil(condition, WAIT_MSEC), "Timed out waiting for " + what);
        }
    }
}
