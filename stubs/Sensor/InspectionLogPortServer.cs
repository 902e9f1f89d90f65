// Stand-in for the sensor device: its inspection logs port. When the inspection log is published
// it sends each inspection kept, as the capture port sent it, and holds the next one until the
// client releases the one it has; a publish that is aborted ends with a packet of type
// PUBLISH_LOG_ABORTED and no payload.
using System;
using System.IO;
using System.Net.Sockets;

namespace SensorStandIn
{
    public class InspectionLogPortServer : PortServer
    {
        public const uint PAYLOAD_TYPE_PUBLISH_LOG_ABORTED = 0x21;

        private readonly InspectionLog _Log;

        public InspectionLogPortServer(int port, InspectionLog log) : base(port)
        {
            _Log = log;
        }

        protected override void Serve(NetworkStream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            while (_Log.WaitForPublish(Stopping))
            {
                bool aborted;
                byte[] frame;
                while ((frame = _Log.NextPublished(out aborted)) != null)
                {
                    WritePacket(stream, CapturePortServer.PAYLOAD_TYPE_INSPECTION, frame);
                    uint frameNumber = BitConverter.ToUInt32(frame, 0);
                    while (!CapturePortServer.IsRelease(reader.ReadBytes(CapturePortServer.IMPORT_HEADER_SIZE), frameNumber))
                    {
                    }
                }
                if (aborted)
                    WritePacket(stream, PAYLOAD_TYPE_PUBLISH_LOG_ABORTED, new byte[0]);
            }
        }
    }
}
