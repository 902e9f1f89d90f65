/*
 * Exercises the four sensor port types (command, capture, device status, synchronization) over
 * loopback against SensorStandIn port servers. It also checks connection outcomes: refused then
 * retried, timed out, closed by the server, and an unparsable header. Port state and reply events
 * go into BlockingCollections, and Take waits up to WAIT_MSEC for the next item, so each test
 * reads the events in order. Connect starts the port's thread, opens the connection and asserts
 * CONNECTING then CONNECTED. Every started port and server is recorded, so Dispose stops the ports
 * before the servers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using BelveTor.Networking.Sockets;
using SensorStandIn;
using Xunit;

namespace BelveTorModel.Tests
{
    /// <summary>
    /// The four sensor ports, each connected over loopback to the sensor stand-in started here.
    /// </summary>
    public class SensorPortTests : IDisposable
    {
        /// <summary>
        /// Limit in milliseconds for each awaited event, and the connect timeout that Connect
        /// passes.
        /// </summary>
        private const int WAIT_MSEC = 5000;

        private readonly SensorState _Sensor = new SensorState();
        private readonly List<PortServer> _Servers = new List<PortServer>();
        private readonly List<SensorBasePort> _Ports = new List<SensorBasePort>();

        public SensorPortTests()
        {
            _Sensor.Set("Sensor.Name", "Line 1");
        }

        public void Dispose()
        {
            foreach (SensorBasePort port in _Ports)
                port.StopThread();
            foreach (PortServer server in _Servers)
                server.Stop();
        }

        [Fact]
        public void CommandPort_SetThenGetAndRead_RepliesWithTheValue()
        {
            SensorCommandPort port = Connect(new SensorCommandPort("Command", new CommandPortChannels("Command")), CommandServer().Port);

            // SET replies without a payload, so its text is null. GET and a lowercase read both
            // return the value just set.
            Assert.Equal(Tuple.Create(CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED, (string)null), Request(port, "SET", "Exposure 250"));
            Assert.Equal(Tuple.Create(CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED, "250"), Request(port, "GET", "Exposure"));
            Assert.Equal(Tuple.Create(CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED, "250"), Request(port, "read", "Exposure"));
        }

        [Fact]
        public void CommandPort_ErrorReply_FailsWithItsTextAndKeepsTheChannel()
        {
            SensorCommandPort port = Connect(new SensorCommandPort("Command", new CommandPortChannels("Command")), CommandServer().Port);

            // An unknown name fails with a code and text, and an unknown operation fails with the
            // code alone. The channel stays connected, and the next request succeeds.
            Assert.Equal(Tuple.Create(CommandProtocolEventType.COMMAND_RESPONSE_FAILURE, "101 Unknown value Gain"), Request(port, "GET", "Gain"));
            Assert.Equal(Tuple.Create(CommandProtocolEventType.COMMAND_RESPONSE_FAILURE, "100"), Request(port, "TEACH", "Now"));
            Assert.True(port.IsConnected);
            Assert.Equal(Tuple.Create(CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED, "Line 1"), Request(port, "GET", "Sensor.Name"));
        }

        [Fact]
        public void CapturePort_ReceivesFrame_AndNextFrameComesAfterRelease()
        {
            SensorCapturePort port = new SensorCapturePort("Capture", ErrorLocationType.PORT_INSPECTION_CAPTURE,
                new PublishACKPortChannels("Capture"), StandardImportHeader.HEADER_SIZE_BYTES, 100000);
            var frames = new BlockingCollection<Tuple<uint, uint>>();
            var released = new BlockingCollection<uint>();
            // Each frame is recorded as the header's payload size and the first four bytes of the
            // buffer, which the test uses as the frame number.
            port.CaptureEvent += (s, e) => frames.Add(Tuple.Create(e.StandardExportHeader.PayloadInfo.SizeBytes, BitConverter.ToUInt32(e.ReceiveBuffer.Buffer, 0)));
            port.ReleasedFrameEvent += (s, e) => released.Add(e.ReleasedFrameNumber);
            // An interval of 0 makes each frame available at once.
            Connect(port, Start(new CapturePortServer(0) { FrameIntervalMilliseconds = 0 }).Port);
            ReceiveBuffer buffer = new ReceiveBuffer(16);

            Assert.True(port.BeginReceive(buffer));
            Tuple<uint, uint> first = Take(frames);
            // The payload is the frame fields plus one byte per pixel: FRAME_FIELDS_SIZE_BYTES +
            // FrameWidth × FrameHeight.
            Assert.Equal((uint)(CapturePortServer.FRAME_FIELDS_SIZE_BYTES + CapturePortServer.FrameWidth * CapturePortServer.FrameHeight), first.Item1);
            // The release is echoed by ReleasedFrameEvent with the same number. Only after it does
            // the next receive give frame number + 1.
            Assert.True(port.SendReleaseFrame(first.Item2));
            Assert.Equal(first.Item2, Take(released));

            Assert.True(port.BeginReceive(buffer));
            Assert.Equal(first.Item2 + 1, Take(frames).Item2);
        }

        [Fact]
        public void DeviceStatusPort_ReportsStatusOnConnectAndOnChange()
        {
            SensorDeviceStatusPort port = new SensorDeviceStatusPort("Status", new PublishPortChannels("Status"));
            // Set so that each status update is raised as a CaptureEvent and recorded.
            port.FireCaptureEvents = true;
            var updates = new BlockingCollection<string>();
            port.CaptureEvent += (s, e) => updates.Add(Encoding.UTF8.GetString(e.BinaryReader.ReadBytes(e.StreamLengthBytes)));
            Connect(port, Start(new DeviceStatusPortServer(0, _Sensor)).Port);

            // The state is sent as soon as the port connects, as name=value lines. A later change
            // sends just the changed value.
            Assert.Equal("Sensor.Name=Line 1\n", Take(updates));
            _Sensor.Set("Sensor.Name", "Line 2");
            Assert.Equal("Sensor.Name=Line 2\n", Take(updates));
        }

        [Fact]
        public void SynchronizationPort_ReceivesOneChangeSetPerRequest()
        {
            SensorSynchronizationPort port = new SensorSynchronizationPort("Synch", new PublishPortChannels("Synch"));
            var changeSets = new BlockingCollection<string>();
            // A change set is a 4-byte sequence number followed by UTF-8 text for the rest of
            // ReceivedBytes.
            port.CaptureEvent += (s, e) => changeSets.Add(BitConverter.ToUInt32(e.ReceivedChangeSet.RXBuffer, 0) + ":" +
                Encoding.UTF8.GetString(e.ReceivedChangeSet.RXBuffer, 4, (int)e.ReceivedChangeSet.ReceivedBytes - 4));
            Connect(port, Start(new SynchronizationPortServer(0, _Sensor)).Port);
            ChangeSet changeSet = new ChangeSet();

            Assert.True(port.BeginReceiveChangeSet(changeSet));
            // The first request gets sequence 1 with the full state. After Trigger is set, the
            // second gets sequence 2 with only that change.
            Assert.Equal("1:Sensor.Name=Line 1\n", Take(changeSets));
            _Sensor.Set("Trigger", "External");
            Assert.True(port.BeginReceiveChangeSet(changeSet));
            Assert.Equal("2:Trigger=External\n", Take(changeSets));
        }

        [Fact]
        public void OpenConnection_Refused_RetriesUntilTheSensorListens()
        {
            // A port that was just free, with nothing listening on it, so attempts are refused
            // until CommandServer binds it.
            int portNumber = FreePort();
            SensorCommandPort port = new SensorCommandPort("Command", new CommandPortChannels("Command"));
            var events = StartThread(port);

            port.OpenConnection("127.0.0.1", portNumber, WAIT_MSEC);
            Assert.Equal(PortEventType.CONNECTING, Take(events));
            Assert.Equal(PortEventType.CONNECTION_REFUSED_NO_LISTENER, Take(events));
            CommandServer(portNumber);
            // The port keeps retrying and may report several refusals, so they are skipped until
            // CONNECTED.
            Assert.Equal(PortEventType.CONNECTED, TakeAfterRefusals(events));
        }

        [Fact]
        public void OpenConnection_NoSensor_TimesOut()
        {
            SensorCommandPort port = new SensorCommandPort("Command", new CommandPortChannels("Command"));
            var events = StartThread(port);

            // A 700 ms limit, well under WAIT_MSEC, so the timeout arrives before Take gives up;
            // refusals during the retries are skipped.
            port.OpenConnection("127.0.0.1", FreePort(), 700);
            Assert.Equal(PortEventType.CONNECTING, Take(events));
            Assert.Equal(PortEventType.CONNECTION_TIMED_OUT, TakeAfterRefusals(events));
            Assert.Equal(ChannelStateType.CONNECTION_TIMED_OUT, port.ChannelStatus.ChannelState);
        }

        [Fact]
        public void SensorClosingTheConnection_IsReportedAsConnectionLost()
        {
            SensorDeviceStatusPort port = new SensorDeviceStatusPort("Status", new PublishPortChannels("Status"));
            DeviceStatusPortServer server = Start(new DeviceStatusPortServer(0, _Sensor));
            Connect(port, server.Port);
            // Watched after Connect, so this collection holds only the events that follow.
            var events = Watch(port);

            server.Stop();
            Assert.Equal(PortEventType.CONNECTION_LOST, Take(events));
            Assert.False(port.IsConnected);
        }

        [Fact]
        public void DeviceStatusPort_HeaderThatFailsToParse_IsReportedAsConnectionLost()
        {
            TcpListener sensor = new TcpListener(IPAddress.Loopback, 0);
            sensor.Start();
            try
            {
                SensorDeviceStatusPort port = Connect(new SensorDeviceStatusPort("Status", new PublishPortChannels("Status")), ((IPEndPoint)sensor.LocalEndpoint).Port);
                var events = Watch(port);
                using (TcpClient client = sensor.AcceptTcpClient())
                {
                    // A header-sized block of zero bytes, which the test expects to fail parsing;
                    // the port then reports the connection lost.
                    client.GetStream().Write(new byte[StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES], 0, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES);
                    Assert.Equal(PortEventType.CONNECTION_LOST, Take(events));
                }
            }
            finally
            {
                sensor.Stop();
            }
        }

        /// <summary>
        /// Port 0 lets the system pick a port; the retry test passes a fixed number instead.
        /// </summary>
        private CommandPortServer CommandServer(int portNumber = 0)
        {
            return Start(new CommandPortServer(portNumber, new SensorCommandHandler(_Sensor)));
        }

        private T Start<T>(T server) where T : PortServer
        {
            server.Start();
            // Recorded so that Dispose stops it.
            _Servers.Add(server);
            return server;
        }

        private T Connect<T>(T port, int portNumber) where T : SensorBasePort
        {
            // Watched before the thread starts, so CONNECTING cannot be missed.
            var events = StartThread(port);
            port.OpenConnection("127.0.0.1", portNumber, WAIT_MSEC);
            Assert.Equal(PortEventType.CONNECTING, Take(events));
            Assert.Equal(PortEventType.CONNECTED, Take(events));
            return port;
        }

        private BlockingCollection<PortEventType> StartThread(SensorBasePort port)
        {
            var events = Watch(port);
            port.StartThread();
            _Ports.Add(port);
            return events;
        }

        /// <summary>
        /// Returns the first event that is not a refusal.
        /// </summary>
        private static PortEventType TakeAfterRefusals(BlockingCollection<PortEventType> events)
        {
            PortEventType eventType;
            while ((eventType = Take(events)) == PortEventType.CONNECTION_REFUSED_NO_LISTENER)
            {
            }
            return eventType;
        }

        private static BlockingCollection<PortEventType> Watch(SensorBasePort port)
        {
            var events = new BlockingCollection<PortEventType>();
            port.PortStateEvent += (s, e) => events.Add(e.EventType);
            return events;
        }

        /// <summary>Sends one request and waits for its outcome and payload text.</summary>
        private static Tuple<CommandProtocolEventType, string> Request(SensorCommandPort port, string operation, string command)
        {
            var replies = new BlockingCollection<Tuple<CommandProtocolEventType, string>>();
            // The payload is read as UTF-8 when there is a reader, and is null otherwise.
            EventHandler<CommandProtocolEventArgs> onReply = (s, e) => replies.Add(Tuple.Create(e.EventType,
                e.ResponsePayloadReader == null ? null : Encoding.UTF8.GetString(e.ResponsePayloadReader.ReadBytes(e.ResponsePayloadLength))));
            // The handler is attached for this one request and removed in finally, so later
            // replies don't land in this collection.
            port.ProtocolEvent += onReply;
            try
            {
                Assert.True(port.BeginCommandRequest(operation, command));
                return Take(replies);
            }
            finally
            {
                port.ProtocolEvent -= onReply;
            }
        }

        private static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, WAIT_MSEC), "nothing arrived in time");
            return item;
        }

        /// <summary>
        /// Binding to port 0 reveals a free port, which is then released; nothing listens there
        /// until a test starts a server on it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
