using System.IO;
using BelveTor.Model.Common;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// Where a captured inspection's image lies inside its receive buffer.
    /// </summary>
    public class CapturedImageBuffer
    {
        public CapturedImageBuffer(byte[] rawBufferBytes, int imageOffset, int imageSizeBytes, int width, int height)
        {
            RawBufferBytes = rawBufferBytes;
            ImageOffset = imageOffset;
            ImageSizeBytes = imageSizeBytes;
            Width = width;
            Height = height;
        }

        /// <summary>Pixels per row; the image holds one byte (grey level) per pixel.</summary>
        public int Width { get; private set; }

        public int Height { get; private set; }

        public byte[] RawBufferBytes { get; private set; }

        public int ImageOffset { get; private set; }

        public int ImageSizeBytes { get; private set; }
    }

    /// <summary>
    /// One inspection the sensor captured and exported: its export header, then a payload of
    /// the frame number (32-bit little-endian), the slot number, pass/fail status, teach status,
    /// image width and image height (16-bit each), the calibration settings, and the captured
    /// image object (one byte per pixel).
    /// </summary>
    public class CapturedInspection
    {
        private const int FRAME_NUMBER_SIZE_BYTES = sizeof(uint);
        private static readonly int FIELDS_SIZE_BYTES = FRAME_NUMBER_SIZE_BYTES + 5 * sizeof(ushort) + new TransformSettings().RequiredStreamSizeBytes;

        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
        private readonly ReceiveBuffer _RXBuffer;
        private ushort _ImageWidth;
        private ushort _ImageHeight;

        public CapturedInspection(int capacityBytes)
        {
            _RXBuffer = new ReceiveBuffer(capacityBytes);
        }

        public StandardExportHeader StandardExportHeader
        {
            get { return _StandardExportHeader; }
        }

        public ReceiveBuffer RXBuffer
        {
            get { return _RXBuffer; }
        }

        public uint FrameNumber { get; private set; }

        /// <summary>
        /// The change set the sensor's inspection definition was at when it captured this
        /// inspection.
        /// </summary>
        public uint ChangeSetIndex { get; private set; }

        public CapturedImageBuffer CapturedImageBuffer { get; private set; }

        public ushort SlotNumber { get; private set; }

        /// <summary>2 is a pass.</summary>
        public ushort PassFailStatus { get; private set; }

        /// <summary>2, 3 and 4 are teach inspections, 3 the passed teach.</summary>
        public ushort TeachStatus { get; private set; }

        public TransformSettings CalibrationSettings { get; private set; }

        public void Reset()
        {
            _StandardExportHeader.Reset();
            _RXBuffer.Reset();
            FrameNumber = 0;
            ChangeSetIndex = 0;
            CapturedImageBuffer = null;
            SlotNumber = PassFailStatus = TeachStatus = _ImageWidth = _ImageHeight = 0;
            CalibrationSettings = null;
        }

        /// <summary>
        /// Reads the frame number, statuses and calibration settings from the received bytes;
        /// those the payload is too short for stay zero (no calibration settings).
        /// </summary>
        public void Parse()
        {
            FrameNumber = _RXBuffer.BytesReceived >= FRAME_NUMBER_SIZE_BYTES ? System.BitConverter.ToUInt32(_RXBuffer.Buffer, 0) : 0;
            if (_RXBuffer.BytesReceived < FIELDS_SIZE_BYTES)
            {
                return;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(_RXBuffer.Buffer, FRAME_NUMBER_SIZE_BYTES, FIELDS_SIZE_BYTES - FRAME_NUMBER_SIZE_BYTES)))
            {
                SlotNumber = reader.ReadUInt16();
                PassFailStatus = reader.ReadUInt16();
                TeachStatus = reader.ReadUInt16();
                _ImageWidth = reader.ReadUInt16();
                _ImageHeight = reader.ReadUInt16();
                CalibrationSettings = new TransformSettings();
                CalibrationSettings.FromStream(reader, CalibrationSettings.RequiredStreamSizeBytes);
            }
        }

        /// <summary>
        /// Points CapturedImageBuffer at the image object (everything after the fields Parse
        /// reads), or clears it when the payload holds no image.
        /// </summary>
        public void UpdateCapturedImageBuffers(int imageObjectID)
        {
            int imageSizeBytes = _RXBuffer.BytesReceived - FIELDS_SIZE_BYTES;
            CapturedImageBuffer = imageSizeBytes > 0
                ? new CapturedImageBuffer(_RXBuffer.Buffer, FIELDS_SIZE_BYTES, imageSizeBytes, _ImageWidth, _ImageHeight)
                : null;
        }
    }
}
