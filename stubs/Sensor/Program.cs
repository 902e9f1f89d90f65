// Stand-in for the sensor device: a console program that plays a sensor on 127.0.0.1.
// Usage: Sensor.exe [--image-export-port N] [--command-port N] [--maintenance-port N]
//                   [--device-status-port N] [--synchronization-port N] [--capture-port N]
//                   [--background-capture-port N] [--inspection-logs-port N] [--system-debug-log-port N]
//                   [--discovery-port N]
//                   [--user name:password ...]   (full users who may log in; with none, no login is needed
//                                                 and the sensor has no user profile)
using System;
using System.Collections.Generic;
using System.Threading;

namespace SensorStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, int> ports = ParsePorts(args);

            SensorState state = new SensorState();
            SessionCommandHandler sensor = new SessionCommandHandler(state);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] != "--user")
                    continue;
                string[] user = args[i + 1].Split(new[] { ':' }, 2);
                sensor.AddUser(user[0], user.Length > 1 ? user[1] : "");
            }
            CapturePortServer capture = new CapturePortServer(PortOrDefault(ports, "--capture-port", 32105)) { TriggerEvent = new AutoResetEvent(false), ActiveSlot = () => sensor.ActiveSlot, Inspect = sensor.Inspect, Log = sensor.InspectionLog };
            sensor.Triggered += () => capture.TriggerEvent.Set();
            PortServer[] servers =
            {
                new ImageExportServer(PortOrDefault(ports, "--image-export-port", 32200)),
                new CommandPortServer(PortOrDefault(ports, "--command-port", 32102), sensor),
                new CommandPortServer(PortOrDefault(ports, "--maintenance-port", 32109), sensor),
                new DeviceStatusPortServer(PortOrDefault(ports, "--device-status-port", 32103), sensor.DeviceStatus),
                new SynchronizationPortServer(PortOrDefault(ports, "--synchronization-port", 32104), state),
                capture,
                new CapturePortServer(PortOrDefault(ports, "--background-capture-port", 32106)) { TriggerEvent = new AutoResetEvent(false) },
                new InspectionLogPortServer(PortOrDefault(ports, "--inspection-logs-port", 32107), sensor.InspectionLog),
                new SystemDebugLogPortServer(PortOrDefault(ports, "--system-debug-log-port", 32108), sensor.DebugLog),
            };
            foreach (PortServer server in servers)
            {
                server.DebugLog = sensor.DebugLog;
                server.Start();
                Console.WriteLine(server.GetType().Name + " on 127.0.0.1:" + server.Port);
            }
            DiscoveryServer discovery = new DiscoveryServer(PortOrDefault(ports, "--discovery-port", 32100), state, sensor.Users);
            discovery.Start();
            Console.WriteLine(discovery.GetType().Name + " on 127.0.0.1:" + discovery.Port);

            Console.WriteLine("Press Enter to stop.");
            // With no console to read (started in the background) it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            foreach (PortServer server in servers)
                server.Stop();
            discovery.Stop();
            return 0;
        }

        public static Dictionary<string, int> ParsePorts(string[] args)
        {
            Dictionary<string, int> ports = new Dictionary<string, int>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] != "--user")
                    ports[args[i]] = int.Parse(args[i + 1]);
            return ports;
        }

        public static int PortOrDefault(Dictionary<string, int> ports, string name, int defaultPort)
        {
            int port;
            return ports.TryGetValue(name, out port) ? port : defaultPort;
        }
    }
}
