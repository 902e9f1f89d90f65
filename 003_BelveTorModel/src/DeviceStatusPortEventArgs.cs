using System;
using System.IO;

namespace BelveTor.Model
{
    /// <summary>
    /// Class DeviceStatusPortEventArgs.
    /// </summary>
    public class DeviceStatusPortEventArgs : EventArgs
    {
        // Private Data Members
        /// <summary>
        /// The _ binary reader
        /// </summary>
        private readonly BinaryReader _BinaryReader;
        /// <summary>
        /// The _ stream length bytes
        /// </summary>
        private int _StreamLengthBytes;

        // Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceStatusPortEventArgs" /> class.
        /// </summary>
        /// <param name="binaryReader">The binary reader.</param>
        /// <param name="streamLengthBytes">Length of the stream in bytes.</param>
        public DeviceStatusPortEventArgs(BinaryReader binaryReader, int streamLengthBytes)
        {
            // Stores the caller's reader itself, not a copy. When SensorDeviceStatusPort raises
            // the event, the bytes behind it are valid only while the handler runs, because the
            // port reuses the buffer for its next receive.
            _BinaryReader = binaryReader;
            // Count of valid bytes from the start of the stream; the stream itself may be longer.
            _StreamLengthBytes = streamLengthBytes;
        }

        /// <summary>
        /// Gets the binary reader.
        /// </summary>
        /// <value>The binary reader.</value>
        // Public Properties
        public BinaryReader BinaryReader
        {
            get { return _BinaryReader; }
        }

        /// <summary>
        /// Gets the length of the stream in bytes.
        /// </summary>
        /// <value>The length of the stream in bytes.</value>
        public int StreamLengthBytes
        {
            get { return _StreamLengthBytes; }
        }
    }
}
