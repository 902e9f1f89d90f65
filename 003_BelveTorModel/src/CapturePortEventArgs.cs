/*
 * Event data pairing a parsed export header with the receive buffer it describes.
 */
using System;

using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
    /// <summary>
    /// Both references are stored as passed, with no null check, and exposed read-only.
    /// </summary>
    public class CapturePortEventArgs : EventArgs
    {
        private readonly StandardExportHeader _StandardExportHeader;
        private readonly ReceiveBuffer _ReceiveBuffer;

        public CapturePortEventArgs (StandardExportHeader standardExportHeader, ReceiveBuffer receiveBuffer)
        {
            _StandardExportHeader = standardExportHeader;
            _ReceiveBuffer = receiveBuffer;
        }

        public StandardExportHeader StandardExportHeader
        {
            get { return _StandardExportHeader; }
        }

        public ReceiveBuffer ReceiveBuffer
        {
            get { return _ReceiveBuffer; }
        }
    }
}
