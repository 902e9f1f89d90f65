namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// Where a captured inspection's image lies inside its receive buffer.
    /// </summary>
    public class CapturedImageBuffer
    {
        public CapturedImageBuffer(byte[] rawBufferBytes, int imageOffset, int imageSizeBytes)
        {
            RawBufferBytes = rawBufferBytes;
            ImageOffset = imageOffset;
            ImageSizeBytes = imageSizeBytes;
        }

        public byte[] RawBufferBytes { get; private set; }

        public int ImageOffset { get; private set; }

        public int ImageSizeBytes { get; private set; }
    }

    /// <summary>
    /// One inspection the sensor captured and exported: its export header, then a payload of
    /// the frame number (32-bit little-endian) followed by the captured image object.
    /// </summary>
    public class CapturedInspection
    {
        private const int FRAME_NUMBER_SIZE_BYTES = sizeof(uint);

        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
        private readonly ReceiveBuffer _RXBuffer;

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

        public void Reset()
        {
            _StandardExportHeader.Reset();
            _RXBuffer.Reset();
            FrameNumber = 0;
            ChangeSetIndex = 0;
            CapturedImageBuffer = null;
        }

        /// <summary>
        /// Reads the frame number from the received bytes.
        /// </summary>
        public void Parse()
        {
            FrameNumber = _RXBuffer.BytesReceived >= FRAME_NUMBER_SIZE_BYTES ? System.BitConverter.ToUInt32(_RXBuffer.Buffer, 0) : 0;
        }

        /// <summary>
        /// Points CapturedImageBuffer at the image object (everything after the frame number), or
        /// clears it when the payload holds no image.
        /// </summary>
        public void UpdateCapturedImageBuffers(int imageObjectID)
        {
            int imageSizeBytes = _RXBuffer.BytesReceived - FRAME_NUMBER_SIZE_BYTES;
            CapturedImageBuffer = imageSizeBytes > 0
                ? new CapturedImageBuffer(_RXBuffer.Buffer, FRAME_NUMBER_SIZE_BYTES, imageSizeBytes)
                : null;
        }
    }
}
