// Stand-in for the sensor device: a console program that plays a sensor on 127.0.0.1.
// Usage: Sensor.exe [--image-export-port N] [--command-port N] [--device-status-port N]
//                   [--synchronization-port N] [--capture-port N]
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

            ImageExportServer imageExport = new ImageExportServer(PortOrDefault(ports, "--image-export-port", 32200));
            imageExport.Start();
            Console.WriteLine("Image export on 127.0.0.1:" + imageExport.Port);

            SensorState state = new SensorState();
            state.Set("Sensor.Name", "Sensor stand-in");
            PortServer[] servers =
            {
                new CommandPortServer(PortOrDefault(ports, "--command-port", 32102), new SensorCommandHandler(state)),
                new DeviceStatusPortServer(PortOrDefault(ports, "--device-status-port", 32103), state),
                new SynchronizationPortServer(PortOrDefault(ports, "--synchronization-port", 32104), state),
                new CapturePortServer(PortOrDefault(ports, "--capture-port", 32105)),
            };
            foreach (PortServer server in servers)
            {
                server.Start();
                Console.WriteLine(server.GetType().Name + " on 127.0.0.1:" + server.Port);
            }

            Console.WriteLine("Press Enter to stop.");
            // With no console to read (started in the background) it runs until it is killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            imageExport.Stop();
            foreach (PortServer server in servers)
                server.Stop();
            return 0;
        }

        public static Dictionary<string, int> ParsePorts(string[] args)
        {
            Dictionary<string, int> ports = new Dictionary<string, int>();
            for (int i = 0; i + 1 < args.Length; i += 2)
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
