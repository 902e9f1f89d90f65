// Stand-in for the sensor device: its system debug log port. A client gets the events the log
// holds when it connects, then each new event as it is logged, each packet the lines of a saved
// log (see SystemDebugLog): the header and event table, then the events.
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace SensorStandIn
{
    public class SystemDebugLogPortServer : PortServer
    {
        public const uint PAYLOAD_TYPE_DEBUG_LOG = 0x60;

        private readonly SystemDebugLog _Log;

        public SystemDebugLogPortServer(int port, SystemDebugLog log) : base(port)
        {
            _Log = log;
        }

        protected override void Serve(NetworkStream stream)
        {
            uint index;
            KeyValuePair<string, string>[] held = _Log.Events.Snapshot(out index);
            StreamUpdates(stream, _Log.Events, PAYLOAD_TYPE_DEBUG_LOG, _Log.Lines(held.Select(e => e.Value)),
                          (changeIndex, number, line) => _Log.Lines(new[] { line }));
        }
    }
}
