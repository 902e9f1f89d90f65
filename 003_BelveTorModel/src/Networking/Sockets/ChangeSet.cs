using BelveTor.Model.MemoryCore;

namespace BelveTor.Networking.Sockets
{
    /// <summary>
    /// The receive side of one change set: its payload bytes, sized from the export header that
    /// announced it.
    /// </summary>
    public partial class ChangeSet
    {
        private byte[] _RXBuffer = new byte[0];
        private uint _ExpectedBytes;

        public byte[] RXBuffer
        {
            get { return _RXBuffer; }
        }

        public uint ReceivedBytes { get; set; }

        public uint BytesNeeded
        {
            get { return _ExpectedBytes - ReceivedBytes; }
        }

        public void StartReceive(StandardExportHeader header)
        {
            _ExpectedBytes = header.PayloadInfo.SizeBytes;
            if (_RXBuffer.Length < _ExpectedBytes)
            {
                _RXBuffer = new byte[_ExpectedBytes];
            }
            ReceivedBytes = 0;
        }

        public void Reset()
        {
            _ExpectedBytes = 0;
            ReceivedBytes = 0;
        }
    }
}
