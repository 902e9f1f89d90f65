using System.IO;

namespace BelveTor.Model.MemoryCore
{
    /// <summary>
    /// A buffer that a packet is received into in pieces: Prepare sets how many bytes are
    /// expected, the receiver adds to BytesReceived, and BytesNeeded is what is still missing.
    /// The buffer grows when a packet does not fit.
    /// </summary>
    public class ReceiveBuffer
    {
        private byte[] _Buffer;
        private BinaryReader _Reader;

        public ReceiveBuffer(int capacityBytes)
        {
            Allocate(capacityBytes);
        }

        public byte[] Buffer
        {
            get { return _Buffer; }
        }

        /// <summary>
        /// Reads the buffer from its start.
        /// </summary>
        public BinaryReader Reader
        {
            get { return _Reader; }
        }

        public int BytesExpected { get; private set; }

        public int BytesReceived { get; set; }

        public int BytesNeeded
        {
            get { return BytesExpected - BytesReceived; }
        }

        public void Prepare(int bytesExpected)
        {
            if (bytesExpected > _Buffer.Length)
            {
                Allocate(bytesExpected);
            }
            BytesExpected = bytesExpected;
            BytesReceived = 0;
            _Reader.BaseStream.Position = 0;
        }

        public void Reset()
        {
            BytesExpected = 0;
            BytesReceived = 0;
        }

        private void Allocate(int capacityBytes)
        {
            _Buffer = new byte[capacityBytes];
            _Reader = new BinaryReader(new MemoryStream(_Buffer, false));
        }
    }
}
