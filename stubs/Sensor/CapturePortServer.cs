// Stand-in for the sensor device: its inspection capture port. It exports one frame at a time
// (export header, then the frame number; the slot number, pass/fail status, teach status, image
// width and height (16-bit each); the calibration settings (disabled); and a small grey image of
// FrameWidth x FrameHeight, one byte per pixel) and
// holds the next frame until the client releases the one it has, with a 32-byte import header
// (header size, payload type 1 = release frame, payload size, frame number).
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SensorStandIn
{
    public class CapturePortServer : PortServer
    {
        public const uint PAYLOAD_TYPE_INSPECTION = 0x10;
        public const int IMPORT_HEADER_SIZE = 32;
        public const uint IMPORT_RELEASE_EXPORTED_FRAME = 1;
        public const int FrameWidth = 32, FrameHeight = 24;
        /// <summary>Calibration settings: mode, units, decimal digits (16-bit), three 32-bit floats.</summary>
        public const int CALIBRATION_SIZE_BYTES = 3 * sizeof(ushort) + 3 * sizeof(float);
        public const int FRAME_FIELDS_SIZE_BYTES = sizeof(uint) + 5 * sizeof(ushort) + CALIBRATION_SIZE_BYTES;
        private const ushort PASS = 2, FAIL = 1, NOT_TEACH = 0, CALIBRATION_DISABLED = 2, MILLIMETERS = 1;

        private int _FrameNumber;

        public CapturePortServer(int port) : base(port)
        {
        }

        public int FrameIntervalMilliseconds { get; set; } = 100;

        /// <summary>The inspection slot each frame comes from (the sensor's active slot).</summary>
        public Func<int> ActiveSlot { get; set; } = () => 1;

        /// <summary>Inspects each frame (the sensor's inspection): whether it passed.</summary>
        public Func<bool> Inspect { get; set; } = () => true;

        /// <summary>When set, each frame waits for this to be signalled (a trigger).</summary>
        public AutoResetEvent TriggerEvent { get; set; }

        /// <summary>When set, each frame sent is kept in this inspection log.</summary>
        public InspectionLog Log { get; set; }

        protected override void Serve(NetworkStream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            while (!Stopping.IsCancellationRequested)
            {
                if (TriggerEvent != null && WaitHandle.WaitAny(new[] { TriggerEvent, Stopping.WaitHandle }) != 0)
                    return;
                uint frameNumber = (uint)Interlocked.Increment(ref _FrameNumber);
                byte[] frame = Frame(frameNumber);
                WritePacket(stream, PAYLOAD_TYPE_INSPECTION, frame);
                if (Log != null)
                    Log.Captured(frame);

                // Releases of other frames (or other requests) do not free this one.
                while (!IsRelease(reader.ReadBytes(IMPORT_HEADER_SIZE), frameNumber))
                {
                }
                Thread.Sleep(FrameIntervalMilliseconds);
            }
        }

        internal static bool IsRelease(byte[] request, uint frameNumber)
        {
            if (request.Length < IMPORT_HEADER_SIZE)
                throw new EndOfStreamException();
            BinaryReader fields = new BinaryReader(new MemoryStream(request));
            if (fields.ReadUInt32() != IMPORT_HEADER_SIZE)
                throw new IOException("Not an import header");
            uint payloadType = fields.ReadUInt32();
            fields.ReadUInt32();
            return payloadType == IMPORT_RELEASE_EXPORTED_FRAME && fields.ReadUInt32() == frameNumber;
        }

        private byte[] Frame(uint frameNumber)
        {
            MemoryStream payload = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(payload);
            writer.Write(frameNumber);
            foreach (ushort field in new[] { (ushort)ActiveSlot(), Inspect() ? PASS : FAIL, NOT_TEACH, (ushort)FrameWidth, (ushort)FrameHeight, CALIBRATION_DISABLED, MILLIMETERS, (ushort)0 })
                writer.Write(field);
            writer.Write(1f);
            writer.Write(1f);
            writer.Write(1f);
            for (int pixel = 0; pixel < FrameWidth * FrameHeight; pixel++)
                writer.Write((byte)(frameNumber * 16 + pixel));
            writer.Flush();
            return payload.ToArray();
        }
    }
}
