/*
 * Receives change sets from a sensor over a connected socket in two stages. A fixed-size export
 * header is read into a small private buffer, then the payload is read straight into the
 * ChangeSet's own buffer, sized from that header. BeginReceiveChangeSet arms the state machine and
 * issues the first asynchronous receive. OnSocketReceiveDataCallback keeps re-issuing receives
 * until each stage is full, then advances _RXState. A one-shot timer guards the payload stage, and
 * a timeout, socket error, parse error or status-update error disconnects the port. A finished
 * payload is delivered through CaptureEvent, after which the caller must start the next change
 * set.
 */
using log4net;
using System;
using System.IO;
using System.Net.Sockets;
using System.Timers;
using BelveTor.Networking;
using BelveTor.Networking.Sockets;
using BelveTor.Common;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model
{
    /// <summary>
    /// Carries the ChangeSet that just finished receiving; it is null when constructed without an
    /// argument.
    /// </summary>
    public class SynchronizationPortEventArgs : EventArgs
    {
        private readonly ChangeSet _ReceivedChangeSet;

        public SynchronizationPortEventArgs(ChangeSet receivedChangeSet = null)
        {
            _ReceivedChangeSet = receivedChangeSet;
        }

        public ChangeSet ReceivedChangeSet
        {
            get { return _ReceivedChangeSet; }
        }
    }

    public class SensorSynchronizationPort : SensorBasePort
    {
        private readonly PublishPortChannels _PublishPortScopeChannels;
        /// <summary>
        /// Reused for every change set: it is reset before each receive and parsed from _RXBuffer
        /// once all header bytes are in.
        /// </summary>
        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader();
        /// <summary>
        /// Holds exactly one header, and header-stage receives write into it at offset
        /// _RXBytesReceived.
        /// </summary>
        private byte[] _RXBuffer = new byte[StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES];
        /// <summary>
        /// Wraps _RXBuffer without copying, so the reader parses the same bytes the socket wrote;
        /// it must be rewound to position 0 before each parse.
        /// </summary>
        private readonly MemoryStream _RXMemoryStream;
        private readonly BinaryReader _RXBinaryReader;
        /// <summary>
        /// One-shot receive timeout, armed when the payload stage begins and disarmed when the
        /// payload completes or the port disconnects.
        /// </summary>
        private Timer _RXTimeoutTimer = new Timer();
        /// <summary>
        /// Counts header bytes only; payload progress is tracked in _RXChangeSet.ReceivedBytes
        /// instead.
        /// </summary>
        private int _RXBytesReceived = 0;

        /// <summary>
        /// Normal path: IDLE, then RECEIVING_HEADER (set by BeginReceiveChangeSet), then
        /// RECEIVING_DATA (header parsed), then RECEIVED (payload complete). Errors send the port
        /// back to IDLE or disconnect it.
        /// </summary>
        private enum ReceiveStateType { IDLE, RECEIVING_HEADER, RECEIVING_DATA, RECEIVED };
        private ReceiveStateType _RXState = ReceiveStateType.IDLE;

        /// <summary>
        /// Set by BeginReceiveChangeSet and cleared after disconnect; the callback and timeout
        /// handler dereference it, so it must be non-null whenever a receive is in flight.
        /// </summary>
        private ChangeSet _RXChangeSet = null;

        public event EventHandler<SynchronizationPortEventArgs> CaptureEvent;

        /// <summary>
        /// Copying the delegate to a local keeps an unsubscribe between the null check and the call
        /// from causing a null invocation. Handler exceptions propagate to the receive callback,
        /// which disconnects.
        /// </summary>
        private void FireCaptureEvent()
        {
            EventHandler<SynchronizationPortEventArgs> handler = CaptureEvent;
            if (handler != null)
            {
                using (new ScopeSentinel(_PublishPortScopeChannels.EventCapture, true))
                {
                    handler(this, new SynchronizationPortEventArgs(_RXChangeSet));
                }
            }
        }

        /// <summary>
        /// Clears header progress so a fresh connection always starts idle.
        /// </summary>
        protected override void OnPreConnect()
        {
            _RXBytesReceived = 0;
            _RXState = ReceiveStateType.IDLE;
        }

        protected override void OnChannelConnected()
        {
        }

        /// <summary>
        /// The timer is stopped first so it cannot report a timeout on a connection that is already
        /// closing.
        /// </summary>
        protected override void OnPreDisconnect()
        {
            _RXTimeoutTimer.Enabled = false;
            _RXState = ReceiveStateType.IDLE;
            _RXBytesReceived = 0;
        }

        /// <summary>
        /// Releases the caller's ChangeSet; after reconnecting, a new one must be passed to
        /// BeginReceiveChangeSet.
        /// </summary>
        protected override void OnPostDisconnect()
        {
            _RXChangeSet = null;
        }
        
        public SensorSynchronizationPort(string channelName, PublishPortChannels publishPortScopeChannels) : 
                                    base(channelName, ErrorLocationType.PORT_CHANGE_SET_SYNCH, publishPortScopeChannels, SensorPortConstants.SYNCRHONIZATION_PORT_TX_BUFFER_SIZE, SensorPortConstants.SYNCHRONIZATION_PORT_RX_BUFFER_SIZE)
        {
            _PublishPortScopeChannels = publishPortScopeChannels;
            // The stream's length is fixed to one header, so the parser cannot read past the
            // header bytes.
            _RXMemoryStream = new MemoryStream(_RXBuffer, 0, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES);
            _RXBinaryReader = new BinaryReader(_RXMemoryStream);

            // With AutoReset off the timer fires at most once per arming, and it is re-enabled for
            // each payload.
            _RXTimeoutTimer.AutoReset = false;
            _RXTimeoutTimer.Interval = SensorPortConstants.RECEIVE_TIMED_OUT_MSEC;
            _RXTimeoutTimer.Enabled = false;
            _RXTimeoutTimer.Elapsed += new ElapsedEventHandler(OnRXTimeoutTimerElapsed);
        }

        /// <summary>
        /// Starts receiving one change set. It throws on a null changeSet, and returns false
        /// without throwing when the port is not connected, is disconnecting, or has no connected
        /// socket. It returns true once the first header receive is pending; later failures surface
        /// only through Disconnect.
        /// </summary>
        public bool BeginReceiveChangeSet(ChangeSet changeSet)
        {
            using (new ScopeSentinel(_PublishPortScopeChannels.RXBegin, true))
            {
                if (changeSet == null)
                {
                    throw new ArgumentNullException("changeSet");
                }

                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED)
                {
                    return false;
                }
                if (_Disconnecting == true)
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

                // Clearing the header and rewinding the reader keeps leftovers from a previous
                // change set out of the next parse.
                _StandardExportHeader.Reset();

                _RXChangeSet = changeSet;
                _RXBinaryReader.BaseStream.Position = 0;

                _RXBytesReceived = 0;
                // The state is set before BeginReceive because the callback can run as soon as
                // data arrives, possibly before this method returns.
                _RXState = ReceiveStateType.RECEIVING_HEADER;
                try
                {
                    // Tells the channel status that a header of known size is now expected.
                    _ChannelStatus.SetKnownRXStarted(StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES, 0);
                }
                catch (Exception e)
                {
                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                    return false;
                }
                try
                {
                    // Asks for up to a full header; the socket may deliver fewer bytes, and the
                    // callback then asks for the rest.
                    _Socket.BeginReceive(_RXBuffer, _RXBytesReceived, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES, SocketFlags.None, new AsyncCallback(OnSocketReceiveDataCallback), _Socket);
                }
                catch (Exception e)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, e);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Runs once after RECEIVE_TIMED_OUT_MSEC. It picks the error from the current stage and
        /// from whether any bytes of that stage had arrived, then closes with
        /// CLOSED_RECEIVE_TIMED_OUT.
        /// </summary>
        private void OnRXTimeoutTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            using (new ScopeSentinel(_PublishPortScopeChannels.RXTimeout, true))
            {
                RuntimeError re = null;
                _RXTimeoutTimer.Enabled = false;

                if (_RXState == ReceiveStateType.RECEIVING_HEADER)
                {
                    // Any header byte counts as partial: for example, 10 bytes received selects
                    // the partial-data error, and 0 selects no-data.
                    if (_RXBytesReceived > 0)
                    {
                        re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA, "Timeout occurred while receiving data (partial data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutHeaderPartial();
                    }
                    else
                    {
                        re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA, "Timeout occurred while receiving data (no data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutHeaderNone();
                    }
                }
                else if (_RXState == ReceiveStateType.RECEIVING_DATA)
                {
                    // In the payload stage, progress is read from the ChangeSet rather than
                    // _RXBytesReceived, which still holds the header count.
                    if (_RXChangeSet.ReceivedBytes > 0)
                    {
                        re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA, "Timeout occurred while receiving data (partial data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutDataPartial();
                    }
                    else
                    {
                        re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA, "Timeout occurred while receiving data (no data received)");
                        _PublishPortScopeChannels.SetReceiveTimeoutDataNone();
                    }
                }
                else
                {
                    // Reached when the timer fires while idle or after a change set has completed.
                    re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_UNKNOWN_STATE, "Timeout occurred while receiving data (unknown state)");
                    _PublishPortScopeChannels.SetReceiveTimeoutStateUnknown();
                }

                Disconnect(ChannelStateType.CLOSED_RECEIVE_TIMED_OUT, re);
            }
        }

        /// <summary>
        /// Runs on a socket thread for each completed receive. It returns silently if the port is
        /// no longer connected or is disconnecting. Otherwise it ends the receive, records the byte
        /// count, and advances the state machine, re-issuing receives until the current stage is
        /// full. The outer catch turns any unexpected exception into a disconnect.
        /// </summary>
        private void OnSocketReceiveDataCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_PublishPortScopeChannels.RXCallback, true))
            {
                Socket client = null;
                int bytesReceived = 0;

                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED)
                {
                    return;
                }
                if (_Disconnecting == true)
                {
                    return;
                }

                client = (Socket)ar.AsyncState;
                if (client == null)
                {
                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                    return;
                }

                try
                {
                    if (client.Connected == false)
                    {
                        RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, re);
                        return;
                    }

                    bytesReceived = client.EndReceive(ar);
                    // A receive of zero bytes means the peer closed the connection, so the port
                    // treats it as lost.
                    if (bytesReceived <= 0)
                    {
                        RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_ZERO_BYTE_READ, "Client read bytes <= 0");
                        Disconnect(ChannelStateType.CONNECTION_LOST, re);
                        return;
                    }
                    try
                    {
                        _ChannelStatus.SetRXBytesReceived(bytesReceived, SensorPortConstants.RECEIVE_WARNING_MSEC);
                    }
                    catch (Exception e)
                    {
                        RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                        Disconnect(ChannelStateType.CONNECTION_LOST, re);
                        return;
                    }

                    switch (_RXState)
                    {
                        case ReceiveStateType.RECEIVING_HEADER:
                            // Partial headers are completed in place: if the header size were 64
                            // bytes and 20 arrived, the next receive starts at offset 20 and asks
                            // for 44.
                            _RXBytesReceived += bytesReceived;
                            if (_RXBytesReceived < StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES)
                            {
                                try
                                {
                                    _Socket.BeginReceive(_RXBuffer, _RXBytesReceived, StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES - _RXBytesReceived, SocketFlags.None, new AsyncCallback(OnSocketReceiveDataCallback), _Socket);
                                }
                                catch (Exception e)
                                {
                                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, e);
                                    return;
                                }
                            }
                            else
                            {
                                // Rewinds to the start because the parser reads the header from
                                // the beginning of _RXBuffer.
                                _RXBinaryReader.BaseStream.Position = 0;
                                // On a header that fails to parse, the port goes idle and the
                                // connection is dropped.
                                if (_StandardExportHeader.FromStream(_RXBinaryReader, _RXBytesReceived) == false)
                                {
                                    // Header, ChangeSet and state are all cleared before
                                    // disconnecting, so nothing half-parsed survives.
                                    _StandardExportHeader.Reset();
                                    _RXChangeSet.Reset();
                                    _RXState = ReceiveStateType.IDLE;

                                    try
                                    {
                                        _ChannelStatus.SetRXError();
                                    }
                                    catch (Exception e)
                                    {
                                        RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                        Disconnect(ChannelStateType.CONNECTION_LOST, re);
                                        return;
                                    }
                                    Disconnect(ChannelStateType.CONNECTION_LOST, RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE, "Received header could not be parsed."));
                                    return;
                                }
                                try
                                {
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception e)
                                {
                                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                                    return;
                                }
                                _RXState = ReceiveStateType.RECEIVING_DATA;
                                // StartReceive prepares the ChangeSet from the parsed header,
                                // after which BytesNeeded gives the payload size to request.
                                _RXChangeSet.StartReceive(_StandardExportHeader);
                                try
                                {
                                    _ChannelStatus.SetKnownRXStarted((int)_RXChangeSet.BytesNeeded, SensorPortConstants.RECEIVE_WARNING_MSEC);
                                }
                                catch (Exception e)
                                {
                                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                                    return;
                                }

                                // The timer is armed before the first payload receive so that a
                                // stalled payload times out.
                                _RXTimeoutTimer.Enabled = true;
                                try
                                {
                                    // Payload bytes go straight into the ChangeSet's own buffer at
                                    // offset ReceivedBytes, with no extra copy through _RXBuffer.
                                    _Socket.BeginReceive(_RXChangeSet.RXBuffer, (int)_RXChangeSet.ReceivedBytes, (int)_RXChangeSet.BytesNeeded, SocketFlags.None, new AsyncCallback(OnSocketReceiveDataCallback), _Socket);
                                }
                                catch (Exception e)
                                {
                                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, e);
                                    return;
                                }
                            }
                            break;
                        case ReceiveStateType.RECEIVING_DATA:
                            // Advances the ChangeSet's offset: for example, after 600 bytes
                            // arrive, the next receive writes at offset 600 for BytesNeeded bytes.
                            _RXChangeSet.ReceivedBytes += Convert.ToUInt32(bytesReceived);
                            if (_RXChangeSet.BytesNeeded > 0)
                            {
                                try
                                {
                                    _Socket.BeginReceive(_RXChangeSet.RXBuffer, (int)_RXChangeSet.ReceivedBytes, (int)_RXChangeSet.BytesNeeded, SocketFlags.None, new AsyncCallback(OnSocketReceiveDataCallback), _Socket);
                                }
                                catch (Exception e)
                                {
                                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION, e);
                                    return;
                                }
                            }
                            else
                            {
                                // Disarmed before the status update and event, so a slow handler
                                // cannot trigger a receive timeout.
                                _RXTimeoutTimer.Enabled = false;
                                // No further receive is issued after RECEIVED; IsReceiving turns
                                // false, and the caller must call BeginReceiveChangeSet for the
                                // next change set.
                                _RXState = ReceiveStateType.RECEIVED;
                                try
                                {
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception e)
                                {
                                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                                    return;
                                }
                                try
                                {
                                    FireCaptureEvent();
                                }
                                catch (Exception e)
                                {
                                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                                    return;
                                }
                            }
                            break;
                        // Reached when a receive completes while the state is IDLE or RECEIVED,
                        // which this state machine does not expect.
                        default:
                            _RXTimeoutTimer.Enabled = false;
                            _StandardExportHeader.Reset();
                            _RXChangeSet.Reset();
                            try
                            {
                                _ChannelStatus.SetRXError();
                            }
                            catch(Exception e)
                            {
                                RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                Disconnect(ChannelStateType.CONNECTION_LOST, re);
                                return;
                            }
                            _RXState = ReceiveStateType.IDLE;
                            {
                                RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE, "Parsing state machine invalid state detected.");
                                Disconnect(ChannelStateType.CONNECTION_LOST, re);
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    RuntimeError re = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_RECEIVE_CALLBACK, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, re);
                    return;
                }
            }
        }

        /// <summary>
        /// True only while a header or payload receive is in flight, and false when idle or after a
        /// change set has completed.
        /// </summary>
        public bool IsReceiving
        {
            get
            {
                return ((_RXState == ReceiveStateType.RECEIVING_HEADER) || (_RXState == ReceiveStateType.RECEIVING_DATA));
            }
        }
    }
}
