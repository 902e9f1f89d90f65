using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.SystemDebugLog;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.Services.SystemDebugLog;
using SensorStandIn;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// The program's sensor session, started against the sensor stand-in on loopback: each test
    /// starts a session, runs one family of commands, and stops it.
    /// </summary>
    public class SensorSessionServiceTests : IDisposable
    {
        private const int WAIT_MSEC = 30000;

        private readonly SensorState _State = new SensorState();
        private readonly SessionCommandHandler _Sensor;
        private readonly CapturePortServer _Capture = new CapturePortServer(0) { TriggerEvent = new AutoResetEvent(false) };
        private readonly List<PortServer> _Servers = new List<PortServer>();
        private readonly SensorSessionService _Session = ApplicationService.Instance.VESensorSessionService;
        private readonly BaseSensorDescriptor _Descriptor = new BaseSensorDescriptor
        {
            IPAddress = new IPv4Address(BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0)),
        };

        /// <summary>
        /// Starts the stand-in's ports on free port numbers and points the session's channels at
        /// them.
        /// </summary>
        public SensorSessionServiceTests()
        {
            _Sensor = new SessionCommandHandler(_State);
            _Sensor.Triggered += () => _Capture.TriggerEvent.Set();
            ServicePortAssignments.GUICommandChannel = Start(new CommandPortServer(0, _Sensor));
            ServicePortAssignments.MaintenanceChannel = Start(new CommandPortServer(0, _Sensor));
            ServicePortAssignments.LiveDeviceStatusChannel = Start(new DeviceStatusPortServer(0, _Sensor.DeviceStatus));
            ServicePortAssignments.ChangeSetChannel = Start(new SynchronizationPortServer(0, _State));
            ServicePortAssignments.LiveInspectionCaptureChannel = Start(_Capture);
            ServicePortAssignments.BackgroundInspectionCaptureChannel = Start(new CapturePortServer(0) { TriggerEvent = new AutoResetEvent(false) });
            ServicePortAssignments.InspectionLogsCaptureChannel = Start(new CapturePortServer(0) { TriggerEvent = new AutoResetEvent(false) });
            ServicePortAssignments.SystemDebugLogChannel = Start(new SystemDebugLogPortServer(0, _Sensor.DebugLog));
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
            Ping pinger = (Ping)typeof(SensorSessionService).GetField("_SensorPinger", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Session);
            FieldInfo pending = typeof(Ping).GetField("cts", BindingFlags.NonPublic | BindingFlags.Instance);
            if (pending.GetValue(pinger) == null)
                pending.SetValue(pinger, new CancellationTokenSource());
        }

        private int Start(PortServer server)
        {
            server.Start();
            _Servers.Add(server);
            return server.Port;
        }

        public void Dispose()
        {
            _Session.StopService();
            foreach (PortServer server in _Servers)
                server.Stop();
        }

        private void StartSession()
        {
            _Session.StartService(_Descriptor);
            Assert.True(SpinWait.SpinUntil(() => _Session.ServiceState == ServiceStateType.SERVICE_RUNNING, WAIT_MSEC), _Session.ServiceStatusInfo);
            int[] standInPorts = _Servers.Select(server => server.Port).ToArray();
            WaitFor(() => _Session.ChannelStatusList.Where(c => standInPorts.Contains(c.PortNumber)).All(c => c.ChannelState == ChannelStateType.CONNECTED),
                    "the session's channels to connect: " + string.Join(", ", _Session.ChannelStatusList.Select(c => c.Name + " " + c.PortNumber + " " + c.ChannelState)));
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            Assert.True(SpinWait.SpinUntil(condition, WAIT_MSEC), "Timed out waiting for " + what);
        }

        private static void Completes(Action<Action> command)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            command(() => done.Set());
            Assert.True(done.WaitOne(WAIT_MSEC), "The completion action was not called");
        }

        private static CommandValueException Complete(Action<Action<CommandValueException>> command)
        {
            CommandValueException result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            command(exception => { result = exception; done.Set(); });
            Assert.True(done.WaitOne(WAIT_MSEC), "The command did not complete");
            return result;
        }

        [Fact]
        public void StartService_ReachesRunningWithTheSensorsDeviceSettings()
        {
            List<ServiceStateType> states = new List<ServiceStateType>();
            _Session.ServiceStateUpdated += (sender, e) => states.Add(e.ServiceState);

            StartSession();

            Assert.Equal(new[] { ServiceStateType.SERVICE_STARTING, ServiceStateType.SERVICE_RUNNING }, states.Take(2).ToArray());
            Assert.True(_Descriptor.IsConnected);
            Assert.Equal("Sensor stand-in", _Session.NameValue.ActualValue);
            Assert.Equal(32, _Session.FOVMaximumWidth);
            Assert.Equal("Camera", _Session.Sensor.Inspection.Tools.Single().ToolTypeString);
            Assert.Equal(16, _Session.ToolBox.Count);
            Assert.Equal(5, _Session.DIO_InfoList.Count());
            Assert.Equal(ChannelStateType.CONNECTED, _Session.ChannelStatusList.Single(c => c.PortNumber == ServicePortAssignments.GUICommandChannel).ChannelState);
        }

        [Fact]
        public void StopService_ClosesTheSessionAndItsChannels()
        {
            StartSession();

            _Session.StopService();

            Assert.Equal(ServiceStateType.SERVICE_STOPPED, _Session.ServiceState);
            Assert.Null(_Session.Sensor);
            Assert.Null(_Session.ActiveDescriptor);
            Assert.False(_Descriptor.IsConnected);
            Assert.DoesNotContain(_Session.ChannelStatusList, c => c.ChannelState == ChannelStateType.CONNECTED);
        }

        [Fact]
        public void Snap_GivesACapturedInspectionWithItsImage()
        {
            StartSession();
            ManualResetEvent received = new ManualResetEvent(false);
            _Session.CapturedInspectionReceived += (sender, e) => received.Set();

            _Session.Snap();

            Assert.True(received.WaitOne(WAIT_MSEC));
            bool inputsChanged = false;
            CapturedInspection inspection = _Session.GetNextPendingCapturedInspection(null, ref inputsChanged);
            Assert.Equal(1u, inspection.FrameNumber);
            Assert.Equal(CapturePortServer.FrameWidth * CapturePortServer.FrameHeight, inspection.CapturedImageBuffer.ImageSizeBytes);
        }

        [Fact]
        public void ProductChange_LoadsTheInspectionOfTheSlot()
        {
            StartSession();
            Assert.Null(Complete(done => _Session.AddNewInspection(2, "Second", done)));

            _Session.ProductChange(2);

            WaitFor(() => _Sensor.ActiveSlot == 2, "the sensor to load slot 2");
            WaitFor(() => _Session.InspectionNumberValue.ActualValue == 2 && _Session.InspectionNameValue.ActualValue == "Second",
                    "the session to see slot 2 loaded");
        }

        [Fact]
        public void InspectionCommands_AddRenameCopyMoveAndRemoveSlots()
        {
            StartSession();

            Assert.Null(Complete(done => _Session.AddInspection(done)));
            Assert.Null(Complete(done => _Session.RenameInspection(2, "Renamed", done)));
            Assert.Null(Complete(done => _Session.CopyInspection(2, 3, "Copy", done)));
            Assert.True(_Session.MoveInspection(3, 7));
            WaitFor(() => _Sensor.Slots.ContainsKey(7), "the move");
            Assert.Null(Complete(done => _Session.RemoveInspection(2, done)));

            Assert.Equal(new[] { 1, 7 }, _Sensor.Slots.Keys);
            Assert.Equal("Copy", _Sensor.Slots[7].Key);
            WaitFor(() => _Session.InspectionDirectory.ActualValue.Select(i => i.SlotNumber).SequenceEqual(new[] { 1, 7 }),
                    "the session's inspection directory");
        }

        [Fact]
        public void RefusedCommand_ReachesOnCompleteWithTheSensorsError()
        {
            StartSession();

            CommandValueException exception = Complete(done => _Session.RemoveInspection(9, done));

            Assert.Equal(SessionCommandHandler.REFUSED + " SLOT_EMPTY", exception.Message);
            Assert.Same(exception.CommandValue, _Session.Sensor.GetDataValue("Sensor.System.ProductChange.RemoveInspection"));
        }

        [Fact]
        public void DownloadThenUpload_CopiesAnInspectionIntoAnotherSlot()
        {
            StartSession();

            byte[] inspection = _Session.DownloadInspection(1);
            MaintenanceOperationEventType outcome = _Session.UploadInspection(4, inspection);

            Assert.Equal(MaintenanceOperationEventType.UploadProfileComplete, outcome);
            Assert.Equal(new uint[] { 1, 4 }, _Session.DownloadInspectionSlotList());
            Assert.Equal(_Sensor.Slots[1].Value, _Sensor.Slots[4].Value);
            Assert.Equal(MaintenanceOperationEventType.UploadFileCorrupted, _Session.UploadInspection(5, new byte[0]));
        }

        [Fact]
        public void ToolCommands_AddCopyMoveAndRemoveTools()
        {
            StartSession();
            Func<string> tools = () => string.Join(",", _Sensor.Slots[_Sensor.ActiveSlot].Value);

            _Session.AddTool("Blob");
            WaitFor(() => tools() == "Camera,Blob", "the added tool");
            _Session.CopyTool(2);
            WaitFor(() => tools() == "Camera,Blob,Blob", "the copied tool");
            _Session.AddTool("Edge");
            WaitFor(() => tools() == "Camera,Blob,Blob,Edge", "the second added tool");
            _Session.MoveTool(3, 1);
            WaitFor(() => tools() == "Camera,Edge,Blob,Blob", "the moved tool");
            _Session.RemoveTool(3);
            WaitFor(() => tools() == "Camera,Edge,Blob", "the removed tool");
        }

        [Fact]
        public void RebootSensor_CompletesAndTheSensorCountsTheBoot()
        {
            StartSession();
            Completes(done => _Session.RebootSensor(done));

            WaitFor(() => _Session.BootCountValue.ActualValue == 2, "the boot count");
        }

        [Fact]
        public void SystemDebugLog_GetsTheSensorsEventsUntilAReset()
        {
            StartSession();
            SystemDebugLogService log = _Session.SystemDebugLogService;
            Completes(done => _Session.RebootSensor(done));

            WaitFor(() => Events(log).Any(e => e.CaptionTextKey == TextKey.IDS_SystemLog_Event_Reboot && e.BootNumber == 2), "the reboot's event");
            LogEvent reboot = Events(log).Single(e => e.CaptionTextKey == TextKey.IDS_SystemLog_Event_Reboot);
            Assert.Equal(TextKey.IDS_PrintSpec_Event_Boot, reboot.CategoryTextKey);
            Assert.Equal(TextKey.IDS_SystemLog_Event_Reboot, log.EventTable[reboot.ID]);

            ManualResetEvent cleared = new ManualResetEvent(false);
            Action onCleared = () => cleared.Set();
            log.LogCleared += onCleared;
            _Session.ResetSystemDebugLog();
            Assert.True(cleared.WaitOne(WAIT_MSEC), "The reset was not answered");
            log.LogCleared -= onCleared;

            Assert.Empty(Events(log));
        }

        private static List<LogEvent> Events(SystemDebugLogService log)
        {
            using (DispatchedBulkObservableCollection<LogEvent> events = log.GetEventsDispatchedCopy())
                return events.ToList();
        }

        [Fact]
        public void ConfigurationReset_PutsTheSensorsSettingsBack()
        {
            StartSession();
            _Session.FTPServerPortNumber.PendingValue = 2121;
            _Session.FTPServerPortNumber.PushValueToServer();
            WaitFor(() => !_Session.FTPServerPortNumber.IsRequestPending, "the port number to be written");
            Assert.True(_State.TryGet("Sensor.Communications.FTP.ServerPortNumber", out string written) && written == "2121");
            Completes(done => _Session.ConfigurationReset(done));

            WaitFor(() => _Session.FTPServerPortNumber.ActualValue == 21, "the port number to be reset");
        }

        [Fact]
        public void EthernetSettingsUpdate_ReachesTheSensorAndComesBack()
        {
            StartSession();
            string loopback = _Descriptor.IPAddress.Text;
            Completes(done => _Session.EthernetSettingsUpdate(loopback, "255.255.0.0", loopback, done));

            Assert.True(_State.TryGet("Sensor.Communications.Ethernet.SubnetMask", out string mask) && mask == "255.255.0.0");
            WaitFor(() => _Session.GatewayValue.ActualValue == loopback, "the session's gateway value");
        }
    }
}
