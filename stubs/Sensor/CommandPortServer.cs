// Stand-in for the sensor device: its command port. Each request line (ending in CR LF) is
// answered by the SensorCommandHandler.
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SensorStandIn
{
    public class CommandPortServer : PortServer
    {
        private readonly SensorCommandHandler _Handler;

        public CommandPortServer(int port, SensorCommandHandler handler) : base(port)
        {
            _Handler = handler;
        }

        protected override void Serve(NetworkStream stream)
        {
            MemoryStream request = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                request.WriteByte((byte)b);
                byte[] bytes = request.ToArray();
                if (bytes.Length >= 2 && bytes[bytes.Length - 2] == '\r' && bytes[bytes.Length - 1] == '\n')
                {
                    byte[] reply = _Handler.Handle(Encoding.UTF8.GetString(bytes, 0, bytes.Length - 2));
                    stream.Write(reply, 0, reply.Length);
                    request.SetLength(0);
                }
            }
        }
    }
}
