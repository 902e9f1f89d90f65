// Stand-in for the sensor device: its change set (synchronization) port. A client gets every
// value as one change set when it connects, then one change set per change. A change set is the
// change set index (32-bit) followed by UTF-8 "name=value" lines.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SensorStandIn
{
    public class SynchronizationPortServer : PortServer
    {
        public const uint PAYLOAD_TYPE_CHANGE_SET = 0x50;

        private readonly SensorState _State;

        public SynchronizationPortServer(int port, SensorState state) : base(port)
        {
            _State = state;
        }

        protected override void Serve(NetworkStream stream)
        {
            uint index;
            KeyValuePair<string, string>[] values = _State.Snapshot(out index);
            StreamUpdates(stream, _State, PAYLOAD_TYPE_CHANGE_SET, ChangeSet(index, values),
                          (changeIndex, name, value) => ChangeSet(changeIndex, new[] { new KeyValuePair<string, string>(name, value) }));
        }

        private static byte[] ChangeSet(uint index, IEnumerable<KeyValuePair<string, string>> values)
        {
            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            writer.Write(index);
            foreach (KeyValuePair<string, string> value in values)
                writer.Write(Encoding.UTF8.GetBytes(value.Key + "=" + value.Value + "\n"));
            writer.Flush();
            return payload.ToArray();
        }
    }
}
