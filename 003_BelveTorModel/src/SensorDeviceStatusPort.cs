using System;
using System.IO;
using System.Net.Sockets;
using System.Timers;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model
{
#region Class SensorDeviceStatusPort
    /// <summary>
    /// Class SensorDeviceStatusPort.
    /// </summary>
    public class SensorDeviceStatusPort : SensorBasePort
    {
        private static readonly int SOCKET_TX_BUFFER_SIZE_BYTES     = 100;
        /// <summary>
        /// The header and each payload are received separately at offset 0 of _RXBuffer, so each
        /// must fit in 1000 bytes on its own. A larger request makes BeginReceive throw, and the
        /// port disconnects.
        /// </summary>
        private static readonly int SOCKET_RX_BUFFER_SIZE_BYTES     = 1000;

        /// <summary>
        /// One update runs IDLE, RECEIVING_HEADER, RECEIVING_DATA, RECEIVED. RECEIVED is replaced
        /// when the next header receive starts.
        /// </summary>
        private enum ReceiveStateType
        {
            IDLE,
            RECEIVING_HEADER,
            RECEIVING_DATA,
            RECEIVED
        }

        private readonly PublishPortChannels _PublishPortScopeChannels;

        /// <summary>
        /// The _ standard export header
        /// </summary>
        private readonly StandardExportHeader _StandardExportHeader     = new StandardExportHeader();
        /// <summary>
        /// The _ RX memory stream
        /// </summary>
        private readonly MemoryStream _RXMemoryStream;
        /// <summary>
        /// The _ RX binary reader
        /// </summary>
        private readonly BinaryReader _RXBinaryReader;
        /// <summary>
        /// The _ RX buffer
        /// </summary>
        private byte[] _RXBuffer                                        = new byte[SOCKET_RX_BUFFER_SIZE_BYTES];
        /// <summary>
        /// The _ RX timeout timer
        /// </summary>
        private Timer _RXTimeoutTimer                                   = new Timer();
        /// <summary>
        /// The _ RX bytes received
        /// </summary>
        private int _RXBytesReceived                                    = 0;
        /// <summary>
        /// The _ RX bytes needed
        /// </summary>
        private int _RXBytesNeeded                                      = 0;
        /// <summary>
        /// The _ RX state
        /// </summary>
        private ReceiveStateType _RXState                               = ReceiveStateType.IDLE;


        // Sensor Event To Owner Handling
        /// <summary>
        /// Occurs when [capture event].
        /// </summary>
        public event EventHandler<DeviceStatusPortEventArgs> CaptureEvent;

        /// <summary>
        /// The _ fire capture events
        /// </summary>
        bool _FireCaptureEvents;

        /// <summary>
        /// Fires the capture event.
        /// </summary>
        private void FireCaptureEvent()
        {
            // Copy to a local so an unsubscribe on another thread cannot null the delegate between
            // the check and the call.
            EventHandler<DeviceStatusPortEventArgs> captureEvent = CaptureEvent;
            if (captureEvent != null)
            {
                // Handlers run synchronously on the receive callback thread; the next header
                // receive is not issued until they return.
                using (new ScopeSentinel(_PublishPortScopeChannels.EventCapture, true))
                {
                    // The reader's stream sits at position 0, and the length is the payload byte
                    // count.
                    captureEvent(this, new DeviceStatusPortEventArgs(_RXBinaryReader, _RXBytesReceived));
                }
            }
        }

        // Switching Hooks

        /// <summary>
        /// Called when just before connect.
        /// </summary>
        protected override void OnPreConnect()
        {
            // Reset the parser
            _RXBytesReceived                    = 0;
            // The timeout timer is not touched here; it is stopped in OnPreDisconnect and armed
            // only once a header has been parsed.
            _RXBytesNeeded                      = 0;
            _RXState                            = ReceiveStateType.IDLE;
        }

        /// <summary>
        /// Called when [channel connected].
        /// </summary>
        protected override void OnChannelConnected()
        {
            // Start the RX process
            BeginReceiveNextUpdate();
        }

        /// <summary>
        /// Called when [pre disconnect].
        /// </summary>
        protected override void OnPreDisconnect()
        {
            // Stop the RX timer
            _RXTimeoutTimer.Enabled             = false;
            _RXState                            = ReceiveStateType.IDLE;
            // Reset the parser
            _RXBytesReceived                    = 0;
            _RXBytesNeeded                      = 0;
        }

        /// <summary>
        /// Called when [post disconnect].
        /// </summary>
        protected override void OnPostDisconnect()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorDeviceStatusPort" /> class.
        /// </summary>
        /// <param name="channelName">Name of the channel.</param>
        /// <param name="publishPortScopeChannels">The scope channels to publish to.</param>
        public SensorDeviceStatusPort(string channelName, PublishPortChannels publishPortScopeChannels)
            : base(channelName, ErrorLocationType.PORT_LIVE_DEVICE_STATUS, publishPortScopeChannels, SOCKET_TX_BUFFER_SIZE_BYTES, SOCKET_RX_BUFFER_SIZE_BYTES)
        {
            _PublishPortScopeChannels = publishPortScopeChannels;

            // Private constructor work
            _RXMemoryStream                         = new MemoryStream(_RXBuffer, 0, SOCKET_RX_BUFFER_SIZE_BYTES);
            // The stream wraps _RXBuffer directly and cannot grow, so bytes that BeginReceive
            // writes into the buffer are read through _RXBinaryReader without copying.
            _RXBinaryReader                         = new BinaryReader(_RXMemoryStream);
            // One-shot: the timer fires at most once per arming and is armed only after a header
            // is parsed, so it limits the payload wait, not the wait for the next header.
            _RXTimeoutTimer.AutoReset               = false;
            // 90000 ms for the whole payload, not per chunk, since the timer is not re-armed as
            // chunks arrive.
            _RXTimeoutTimer.Interval                = SensorPortConstants.RECEIVE_TIMED_OUT_MSEC;
            _RXTimeoutTimer.Enabled                 = false;
            // No SynchronizingObject is set, so Elapsed runs on a thread-pool thread,
            // independently of the receive callback.
            _RXTimeoutTimer.Elapsed                 += OnRXTimeoutTimerElapsed;
        }

        /// <summary>
        /// Begins the receive of next update.
        /// </summary>
        /// <returns><c>true</c> if the receive was started, <c>false</c> otherwise.</returns>
        private bool BeginReceiveNextUpdate()
        {
            // Scope block
            using (new ScopeSentinel(_PublishPortScopeChannels.RXBegin, true))
            {

                // Returns false without issuing a read when the channel is not connected, is
                // disconnecting, or has no live socket; both callers here ignore the result.
                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED ||
                    _Disconnecting)
                {
                    return false;
                }
                if (_Socket == null)
                {
                    return false;
                }
                if (_Socket.Connected == false)
                {
                    return false;
                }
                // Clear the previously parsed header before reading the next one; its payload size
                // has already been used.
                _StandardExportHeader.Reset();

                // Reset for next read
                _RXBinaryReader.BaseStream.Position     = 0;
                // Each phase counts from zero. _RXBytesReceived is the byte count of the current
                // header or payload only, and also the write offset into _RXBuffer.
                _RXBytesReceived                        = 0;
                // Exactly one header's worth is requested, so no payload bytes are read during the
                // header phase.
                _RXBytesNeeded                          = StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES;
                _RXState                                = ReceiveStateType.RECEIVING_HEADER;

                // The status update runs before the read is issued, so if it throws the port
                // disconnects with no receive pending. The 0 here differs from the
                // RECEIVE_WARNING_MSEC used for the payload.
                try
                {
                    // This is an expected data event => update for warning timer
                    _ChannelStatus.SetKnownRXStarted(_RXBytesNeeded, 0);
                }
                catch (Exception ex)
                {
                    // Exception: disconnect
                    RuntimeError error      = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);

                    // Parsing machine aborted -> return false
                    return false;
                }

                // Start the receive all cycle
                try
                {
                    // The socket is passed as the async state, and the callback takes it from
                    // there.
                    _Socket.BeginReceive(_RXBuffer, _RXBytesReceived, _RXBytesNeeded, SocketFlags.None, OnSocketReceiveDataCallback, _Socket);
                }
                catch (Exception ex)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, ex);
                    // Parsing machine aborted -> return false
                    return false;
                }
                // Parsing machine started -> return true
                return true;
            }
        }

        /// <summary>
        /// Called when [rx timeout timer elapsed].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The e.</param>
        private void OnRXTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Scope block
            using (new ScopeSentinel(_PublishPortScopeChannels.RXTimeout, true))
            {

                RuntimeError error      = null;

                _RXTimeoutTimer.Enabled = false;

                // _RXBytesReceived counts only the current phase, so "partial" means part of this
                // header or payload arrived.
                if (_RXState == ReceiveStateType.RECEIVING_HEADER)
                {
                    if (_RXBytesReceived > 0)
                    {
                        error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA, "Timeout occurred while receiving data (partial data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutHeaderPartial();
                    }
                    else
                    {
                        error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA, "Timeout occurred while receiving data (no data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutHeaderNone();
                    }
                }
                else if (_RXState == ReceiveStateType.RECEIVING_DATA)
                {
                    if (_RXBytesReceived > 0)
                    {
                        error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA, "Timeout occurred while receiving data (partial data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutDataPartial();
                    }
                    else
                    {
                        error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA, "Timeout occurred while receiving data (no data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutDataNone();
                    }
                }
                else
                {
                    // Any other state, IDLE or RECEIVED, is reported as unknown.
                    error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_UNKNOWN_STATE, "Timeout occurred while receiving data (unknown state)");
                    _PublishPortScopeChannels.SetReceiveTimeoutStateUnknown();
                }

                Disconnect(ChannelStateType.CLOSED_RECEIVE_TIMED_OUT, error);
            }
        }

        /// <summary>
        /// Called when [socket receive data callback].
        /// </summary>
        /// <param name="ar">The ar.</param>
        private void OnSocketReceiveDataCallback(IAsyncResult ar)
        {
            // Required for the async model:
            // We read data
            // This function reads it
            // This function calls _Socket.BeginReceive to start the async read wait again

            // Scope block
            using (new ScopeSentinel(_PublishPortScopeChannels.RXCallback, true))
            {

                Socket socket           = null;
                int bytesRead           = 0;

                RuntimeError error;

                // Once a disconnect has started, the completion is dropped without EndReceive and
                // no further read is issued, which ends the receive cycle.
                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED ||
                    _Disconnecting)
                {
                    return;
                }

                // Ensure we've got a client
                socket                  = (Socket)ar.AsyncState;
                // A null async state disconnects instead of throwing.
                if (socket == null)
                {
                    error               = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                try
                {
                    // Make sure the socket is still connected
                    if (socket.Connected == false)
                    {
                        error           = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }

                    // Update the receive count
                    bytesRead           = socket.EndReceive(ar);
                    // EndReceive returns 0 when the remote end has shut down its side, so zero is
                    // treated as a lost connection rather than an empty chunk.
                    if (bytesRead <= 0)
                    {
                        error           = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_ZERO_BYTE_READ, "Client read bytes <= 0");
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }
                    // Example: a 300-byte payload arriving as 120 then 180 bytes leaves received
                    // 120 and needed 180 after the first read. The next read writes at offset 120
                    // for 180 bytes, and needed reaches 0 after it. Reads are capped at needed, so
                    // it never goes negative.
                    _RXBytesReceived        += bytesRead;

                    // Reduce RXBytesNeeded
                    _RXBytesNeeded          -= bytesRead;

                    // Update timer on received data so as to reset warning timer
                    try
                    {
                        // This is an expected data event => update for warning timer
                        _ChannelStatus.SetRXBytesReceived(bytesRead, SensorPortConstants.RECEIVE_WARNING_MSEC);
                    }
                    catch (Exception ex)
                    {
                        // Exception: disconnect
                        error           = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }

                    switch (_RXState)
                    {
                        // Reads are capped at _RXBytesNeeded, so _RXBytesReceived never exceeds
                        // the header size; reaching it means exactly one header is in the buffer.
                        case ReceiveStateType.RECEIVING_HEADER:
                        {
                            // See if we got the header yet ...
                            if (_RXBytesReceived < StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES)
                            {
                                // Not yet: we need to stay here and start the read again
                                // Start the receive and wait again
                                try
                                {
                                    _Socket.BeginReceive(_RXBuffer, _RXBytesReceived, _RXBytesNeeded, SocketFlags.None, OnSocketReceiveDataCallback, _Socket);
                                }
                                catch (Exception ex)
                                {
                                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, ex);
                                    return;
                                }
                                return;
                            }
                            // Process the header
                            _RXBinaryReader.BaseStream.Position = 0;
                            // Parse from offset 0. A header that does not parse is not skipped or
                            // resynchronised: the parser is reset and the channel disconnected.
                            if (_StandardExportHeader.FromStream(_RXBinaryReader, _RXBytesReceived) == false)
                            {
                                // The parser is reset before SetRXError, so it is already IDLE
                                // even if that call throws and the catch disconnects.
                                _StandardExportHeader.Reset();
                                _RXBytesReceived        = 0;
                                _RXBytesNeeded          = 0;
                                _RXState                = ReceiveStateType.IDLE;
                                try
                                {
                                    _ChannelStatus.SetRXError();
                                }
                                catch (Exception ex)
                                {
                                    // Exception: disconnect
                                    error               = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }
                                error                   = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE, "Received header could not be parsed.");
                                Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                return;
                            }
                            // Header was received and parsed, update channel state now
                            try
                            {
                                // The header counts as one completed receive; the payload is then
                                // reported as a separate known receive with its own size.
                                _ChannelStatus.SetRXCompleted();
                            }
                            catch (Exception ex)
                            {
                                // Exception: disconnect
                                error               = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                                Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                return;
                            }

                            // Now prepare to receive the data payload
                            _RXState                = ReceiveStateType.RECEIVING_DATA;

                            // The payload goes to offset 0 and overwrites the header bytes, which
                            // are no longer needed once parsed into _StandardExportHeader.
                            _RXMemoryStream.Position    = 0;
                            _RXBytesReceived            = 0;
                            // Convert.ToInt32 throws if the size does not fit in an int, and the
                            // outer catch disconnects. A size above the 1000-byte buffer makes the
                            // BeginReceive below throw instead.
                            _RXBytesNeeded              = Convert.ToInt32(_StandardExportHeader.PayloadInfo.SizeBytes);

                            try
                            {
                                // This is an expected data event => update for warning timer
                                _ChannelStatus.SetKnownRXStarted(_RXBytesNeeded, SensorPortConstants.RECEIVE_WARNING_MSEC);
                            }
                            catch (Exception ex)
                            {
                                // Exception: disconnect
                                error               = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                                Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                return;
                            }

                            // Start the receive timer
                            _RXTimeoutTimer.Enabled     = true;

                            // Start the receive and wait again
                            try
                            {
                                // The timeout was armed just before this read and is not re-armed
                                // for later chunks, so the whole payload must arrive within one
                                // timeout period.
                                _Socket.BeginReceive(_RXBuffer, _RXBytesReceived, _RXBytesNeeded, SocketFlags.None, OnSocketReceiveDataCallback, _Socket);
                            }
                            catch (Exception ex)
                            {
                                HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, ex);
                                return;
                            }
                        }
                        break;

                        // Completion is judged by _RXBytesNeeded reaching 0, whereas the header
                        // phase compares the received count with the header size.
                        case ReceiveStateType.RECEIVING_DATA:
                        {
                            // See if we got all the data yet ...
                            if (_RXBytesNeeded > 0)
                            {
                                // Not yet: we need to stay here and start the read again
                                // Start the receive and wait again
                                try
                                {
                                    _Socket.BeginReceive(_RXBuffer, _RXBytesReceived, _RXBytesNeeded, SocketFlags.None, OnSocketReceiveDataCallback, _Socket);
                                }
                                catch (Exception ex)
                                {
                                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, ex);
                                    return;
                                }
                            }
                            else
                            {
                                // Stop the receive timer
                                _RXTimeoutTimer.Enabled     = false;

                                // Done with data: rewind and decode
                                _RXState                    = ReceiveStateType.RECEIVED;

                                // Data was received, update channel state now
                                try
                                {
                                    // The timer was stopped just before this, so time spent in the
                                    // status update and capture handlers never counts toward the
                                    // receive timeout.
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception ex)
                                {
                                    // Exception: disconnect
                                    error                   = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                // See if we need to fire any events
                                try
                                {
                                    // Only capture events if requested
                                    if (FireCaptureEvents)
                                    {
                                        // Handlers must read the payload before returning: the
                                        // next header receive starts right after and writes over
                                        // _RXBuffer from offset 0. An exception from a handler
                                        // disconnects the channel.
                                        FireCaptureEvent();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exception: disconnect
                                    error                   = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE, ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                // Start the next update receive sequence
                                BeginReceiveNextUpdate();
                            }
                            break;
                        }
                        // Covers IDLE and RECEIVED. The parser is reset, an RX error reported, and
                        // the channel disconnected.
                        default:
                        {
                            // Should never get here!
                            _RXTimeoutTimer.Enabled = false;
                            _StandardExportHeader.Reset();
                            _RXBytesReceived        = 0;
                            _RXBytesNeeded          = 0;
                            try
                            {
                                _ChannelStatus.SetRXError();
                            }
                            catch (Exception ex)
                            {
                                // Exception: disconnect
                                error               = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, ex);
                                Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                return;
                            }
                            // The state returns to IDLE only after SetRXError succeeds; if that
                            // call throws, the catch disconnects with the state unchanged.
                            _RXState                = ReceiveStateType.IDLE;
                            error                   = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE, "Parsing state machine invalid state detected.");
                            Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        }
                        break;
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // Catches what EndReceive and the calls above throw, such as a socket closed
                    // during the read or a payload size that overflows int.
                    error                       = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_RECEIVE_CALLBACK, ex);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }
            } // END using
        }

        /// <summary>
        /// Gets a value indicating whether this instance is receiving.
        /// </summary>
        /// <value><c>true</c> if this instance is receiving; otherwise, <c>false</c>.</value>
        // Public Properties
        public bool IsReceiving
        {
            get
            {
                // RECEIVED counts as not receiving.
                return (_RXState == ReceiveStateType.RECEIVING_HEADER ||
                        _RXState == ReceiveStateType.RECEIVING_DATA);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fire capture events].
        /// </summary>
        /// <value><c>true</c> if [fire capture events]; otherwise, <c>false</c>.</value>
        public bool FireCaptureEvents
        {
            get
            {
                return _FireCaptureEvents;
            }
            set
            {
                if (_FireCaptureEvents != value)
                {
                    _FireCaptureEvents = value;
                }
            }
        }

    } // END SensorDeviceStatusPort

#endregion

} // END namespace
