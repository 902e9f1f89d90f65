/*
 * Event data for a command-protocol response: whether it failed or was received, plus a reader
 * over the response payload and the payload's length.
 */
using System;
using System.IO;

using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
    /// <summary>
    /// Outcome of a command exchange, used to tell a failed response apart from a received one.
    /// </summary>
    public enum CommandProtocolEventType
    {
        COMMAND_RESPONSE_FAILURE,
        COMMAND_RESPONSE_RECEIVED,
    }

    public class CommandProtocolEventArgs : EventArgs
    {
        private readonly CommandProtocolEventType _EventType;
        /// <summary>
        /// The reader is stored as given rather than wrapped, so its position is wherever the
        /// producer left it when the event is raised.
        /// </summary>
        private readonly BinaryReader _ResponsePayloadReader;
        /// <summary>
        /// Payload length in bytes, kept separately because the reader may expose more data than
        /// belongs to this response.
        /// </summary>
        private readonly int _ResponsePayloadLength;

        public CommandProtocolEventArgs (CommandProtocolEventType eventType, BinaryReader responsePayloadReader, int responsePayloadLength)
        {
            _EventType = eventType;
            _ResponsePayloadReader = responsePayloadReader;
            _ResponsePayloadLength = responsePayloadLength;
        }

        public CommandProtocolEventType EventType
        {
            get { return _EventType; }
        }

        public BinaryReader ResponsePayloadReader
        {
            get { return _ResponsePayloadReader; }
        }

        public int ResponsePayloadLength
        {
            get { return _ResponsePayloadLength; }
        }
    }
}
