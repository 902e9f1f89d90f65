// Stand-in for the sensor device: its live device status port. A client gets the whole status
// (every value the sensor keeps, as UTF-8 "name=value" lines) when it connects and again after
// each change.
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace SensorStandIn
{
    public class DeviceStatusPortServer : PortServer
    {
        public const uint PAYLOAD_TYPE_DEVICE_STATUS = 0x40;

        private readonly SensorState _State;

        public DeviceStatusPortServer(int port, SensorState state) : base(port)
        {
            _State = state;
        }

        protected override void Serve(NetworkStream stream)
        {
            StreamUpdates(stream, _State, PAYLOAD_TYPE_DEVICE_STATUS, Status(), (index, name, value) => Status());
        }

        private byte[] Status()
        {
            uint index;
            StringBuilder status = new StringBuilder();
            foreach (KeyValuePair<string, string> value in _State.Snapshot(out index))
                status.Append(value.Key).Append('=').Append(value.Value).Append('\n');
            return Encoding.UTF8.GetBytes(status.ToString());
        }
    }
}
