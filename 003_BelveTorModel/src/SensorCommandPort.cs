/*
 * Sends one command at a time to a sensor over the base class's connected socket, parses the reply
 * with a byte-counting state machine, and raises ProtocolEvent once the reply is finished. A
 * request is written into a fixed TX buffer and started with BeginSend. The send callback then
 * clears the RX buffer, starts a one-shot response timeout and asks for a 4-byte prefix. Each
 * receive callback appends the bytes it got, and ParseResponseBytes moves the parsing state
 * forward and returns how many more bytes to request. When that count reaches zero, the final
 * state decides the channel status and the event type. Each new request resets the shared RX
 * fields, and a failure at any step calls Disconnect with a RuntimeError.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.ErrorHandling;
using System.Timers;
using log4net;

namespace BelveTor.Model
{
    /// <summary>
    /// Command channel built on SensorBasePort. The base class supplies _Socket, _ChannelStatus,
    /// _Disconnecting, _ErrorLocation, Disconnect and HandleSocketException, which every request
    /// and callback here relies on.
    /// </summary>
    public class SensorCommandPort : SensorBasePort
    {
        /// <summary>
        /// Raised once for each finished reply, success or failure, on the thread that ran the
        /// receive callback. The event args carry the shared RX reader and the payload length.
        /// </summary>
        public event EventHandler<CommandProtocolEventArgs> ProtocolEvent;

        /// <summary>
        /// Scope channels used both to wrap each step in a ScopeSentinel and to record which
        /// early-exit check stopped a request.
        /// </summary>
        private readonly CommandPortChannels _CommandPortScopeChannels;

        /// <summary>
        /// Used for parser errors. LogTx and LogRx below get child logger names ending in ".Tx" and
        /// ".Rx", so request text and reply text can be routed or filtered apart from this logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ILog LogTx = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + ".Tx");
        private static readonly ILog LogRx = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + ".Rx");

        /// <summary>
        /// Sets the size of both fixed buffers and, in ParseResponseBytes, the upper limit on an
        /// encoded payload length. The constructor passes twice this value to the base class.
        /// </summary>
        private static readonly int MAX_TX_BUFFER_LENGTH = 1000000;

        private byte[] _TXBuffer = new byte[MAX_TX_BUFFER_LENGTH];
        /// <summary>
        /// Number of valid bytes of the current request in _TXBuffer. BeginSend sends exactly this
        /// many bytes, and the send callback requires EndSend to report the same count.
        /// </summary>
        private int _TXBufferLength = 0;
        private readonly MemoryStream _TXMemoryStream;
        private readonly BinaryWriter _TXByteWriter;


        /// <summary>
        /// Current parsing step of the reply. ResetResponseValues sets it back to RX_PREFIX before
        /// each request.
        /// </summary>
        private RXParsingStateType _RXParsingState = RXParsingStateType.RX_PREFIX;

        /// <summary>
        /// Reply bytes collect here starting at index 0. _RXBufferLength is both the count received
        /// so far and the offset where the next BeginReceive writes.
        /// </summary>
        private byte[] _RXBuffer = new byte[MAX_TX_BUFFER_LENGTH];
        private int _RXBufferLength = 0;
        private readonly MemoryStream _RXMemoryStream;
        /// <summary>
        /// Wraps _RXBuffer. The parser positions it at the first payload byte before it is handed
        /// to event handlers.
        /// </summary>
        private readonly BinaryReader _RXByteReader;
        /// <summary>
        /// Set only for READ and GET string commands. It decides whether "OK\r\n" ends the reply or
        /// whether a payload follows.
        /// </summary>
        private bool _RXPayloadExpected = false;
        /// <summary>
        /// Index of the first payload byte: 4 for a plain payload, 13 for an encoded one, 6 for an
        /// error code.
        /// </summary>
        private int _RXPayloadStartIndex = 0;
        private int _RXPayloadLength = 0;

        /// <summary>
        /// One-shot timeout covering the whole reply, measured from the moment the send completes.
        /// </summary>
        private Timer _RXTimeoutTimer = new Timer();
        /// <summary>
        /// Comms log line for the reply in progress, filled in as bytes arrive. It is null between
        /// replies and after a disconnect.
        /// </summary>
        private RuntimeLog.LogEntry _RXLogEntry = null;

        /// <summary>
        /// Parsing states. Intermediate states make ParseResponseBytes ask for more bytes. The
        /// receive callback treats RX_SUCCESS, RX_SUCCESS_WITH_PAYLOAD and RX_ERROR_WITH_PAYLOAD as
        /// results; any other state left when no bytes remain to read is a failure that
        /// disconnects.
        /// </summary>
        private enum RXParsingStateType
        {
            RX_PREFIX,
            RX_SIMPLE_ACK,
            RX_ERROR_REMAINDER,
            RX_STANDARD_PAYLOAD,
            RX_PAYLOAD_REMAINDER,
            RX_ENCODING_PREFIX,
            RX_ENCODING_PAYLOAD,
            RX_SUCCESS,
            RX_SUCCESS_WITH_PAYLOAD,
            RX_ERROR,
            RX_ERROR_PREFIX,
            RX_ERROR_WITH_PAYLOAD,
            RX_ERROR_ENCODING
        }
        /// <summary>
        /// Binds the fixed buffers to their streams and prepares a disabled timeout timer. No
        /// socket activity starts here.
        /// </summary>
        public SensorCommandPort(String channelName, CommandPortChannels commandPortScopeChannels) : base(channelName,
                                                                                                          ErrorLocationType.PORT_COMMAND_CHANNEL,
                                                                                                          commandPortScopeChannels,
                                                                                                          2 * MAX_TX_BUFFER_LENGTH,
                                                                                                          2 * MAX_TX_BUFFER_LENGTH)
        {
            _CommandPortScopeChannels = commandPortScopeChannels;
            // A MemoryStream built over an existing array writes straight into _TXBuffer and
            // cannot grow, so writing past 1,000,000 bytes throws NotSupportedException.
            _TXMemoryStream = new MemoryStream(_TXBuffer, 0, MAX_TX_BUFFER_LENGTH);
            _TXByteWriter = new BinaryWriter(_TXMemoryStream);

            // The reader likewise reads straight from _RXBuffer, so moving its stream position is
            // enough to point it at the payload.
            _RXMemoryStream = new MemoryStream(_RXBuffer, 0, MAX_TX_BUFFER_LENGTH);
            _RXByteReader = new BinaryReader(_RXMemoryStream);

            // With AutoReset false, the timer fires at most once each time it is enabled. It
            // starts disabled and is enabled only in the send callback.
            _RXTimeoutTimer.AutoReset = false;
            _RXTimeoutTimer.Interval = SensorPortConstants.RECEIVE_TIMED_OUT_MSEC;
            _RXTimeoutTimer.Enabled = false;
            _RXTimeoutTimer.Elapsed += new ElapsedEventHandler(this.OnRXTimeoutTimerElapsed);
        }

        /// <summary>
        /// Calls every ProtocolEvent handler inside the EventProtocol scope sentinel. Exceptions
        /// thrown by handlers pass to the receive callback, which disconnects.
        /// </summary>
        private void FireProtocolEvent(CommandProtocolEventType eventType)
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot cause a NullReferenceException.
            EventHandler<CommandProtocolEventArgs> tempEvents = this.ProtocolEvent;
            if (tempEvents != null)
            {
                using(new ScopeSentinel(_CommandPortScopeChannels.EventProtocol, true))
                {
                    // Handlers receive the shared reader, already positioned at the payload by
                    // ParseResponseBytes, together with the payload length. A reply without a
                    // payload gives a null reader and 0. The next request overwrites the buffer
                    // under this reader.
                    if (_RXPayloadLength > 0)
                        tempEvents(this, new CommandProtocolEventArgs(eventType, _RXByteReader, _RXPayloadLength));
                    else
                        tempEvents(this, new CommandProtocolEventArgs(eventType, null, 0));
                }
            }
        }

        /// <summary>
        /// Drops any log entry left from an earlier connection, so the receive callback cannot edit
        /// an old line.
        /// </summary>
        protected override void OnPreConnect()
        {
            _RXLogEntry = null;
            RuntimeLog.CommsLog.AddEntry("Connecting...");
        }

        protected override void OnChannelConnected()
        {
            RuntimeLog.CommsLog.AddEntry("Connected");
        }


        /// <summary>
        /// Stops the response timeout and drops the current log entry when a disconnect begins.
        /// </summary>
        protected override void OnPreDisconnect()
        {
            _RXTimeoutTimer.Enabled = false;
            _RXLogEntry = null;
        }

        protected override void OnPostDisconnect()
        {

        }

        /// <summary>
        /// Sends the caller's bytes exactly as given. It throws for a null buffer or a length of
        /// zero or less, and returns false if the socket is missing or not connected, or if the
        /// channel is not CONNECTED or is disconnecting. Because ResetResponseValues leaves
        /// _RXPayloadExpected false, an "OK\r\n" reply completes without reading any payload. A
        /// true result only means the send was started.
        /// </summary>
        public bool BeginByteCommandRequest(Byte[] buffer, Int32 length)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.TXBegin, true))
            {
                if (buffer == null)
                {
                    _CommandPortScopeChannels.SetTransmitBufferNull();
                    throw new ArgumentNullException("buffer");
                }

                if (length <= 0)
                {
                    _CommandPortScopeChannels.SetTransmitBufferInvalidLength();
                    throw new ArgumentNullException("zero length");
                }

                if (_Socket == null)
                {
                    _CommandPortScopeChannels.SetBeginTransmitNullSocket();
                    return false;
                }

                if (_Socket.Connected == false)
                {
                    _CommandPortScopeChannels.SetBeginTransmitSocketDisconnected();
                    return false;
                }

                // Checks both the base channel state and the _Disconnecting flag, so no send
                // starts while a disconnect is in progress.
                if ((_ChannelStatus.ChannelState != ChannelStateType.CONNECTED) || _Disconnecting)
                {
                    _CommandPortScopeChannels.SetBeginReceiveInvalidState();
                    return false;
                }

                // Resets RX parsing before the bytes go out, so a reply cannot be parsed with
                // state left over from the previous request.
                ResetResponseValues();
                // This call sits outside any try block. An exception from it, such as a length
                // larger than buffer.Length or than the 1,000,000-byte TX stream, reaches the
                // caller.
                FormatByteRequest(buffer, length);


                try
                {
                    // Records the start of the transmit with its byte count. If this status update
                    // throws, the connection is dropped and false is returned.
                    _ChannelStatus.SetTXStarted(_TXBufferLength, SensorPortConstants.TRANSMIT_WARNING_MSEC);
                }
                catch (Exception e)
                {
                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return false;
                }

                try
                {
                    // The state object passed here is _Socket, which the send callback reads back
                    // from AsyncState.
                    _Socket.BeginSend(_TXBuffer, 0, _TXBufferLength, SocketFlags.None, new AsyncCallback(this.OnSocketSendDataCallback), _Socket);
                }
                catch (Exception e)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_SEND, e);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Sends the text request "operationID commandID\r\n". It validates its arguments and the
        /// connection the same way as BeginByteCommandRequest. Failures in formatting, logging or
        /// the status update disconnect and return false instead of throwing.
        /// </summary>
        public bool BeginCommandRequest(String operationID, String commandID)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.TXBegin, true))
            {
                if (operationID == null)
                {
                    _CommandPortScopeChannels.SetTransmitBufferNull();
                    throw new ArgumentNullException("operationID");
                }

                if (operationID.Length <= 0)
                {
                    _CommandPortScopeChannels.SetTransmitBufferInvalidLength();
                    throw new ArgumentOutOfRangeException("operationID.Length");
                }

                if (commandID == null)
                {
                    _CommandPortScopeChannels.SetTransmitBufferNull();
                    throw new ArgumentNullException("commandID");
                }

                if (commandID.Length <= 0)
                {
                    _CommandPortScopeChannels.SetTransmitBufferInvalidLength();
                    throw new ArgumentOutOfRangeException("commandID.Length");
                }

                if (_Socket == null)
                {
                    _CommandPortScopeChannels.SetBeginTransmitNullSocket();
                    return false;
                }

                if (_Socket.Connected == false)
                {
                    _CommandPortScopeChannels.SetBeginTransmitSocketDisconnected();
                    return false;
                }

                if ((_ChannelStatus.ChannelState != ChannelStateType.CONNECTED) || _Disconnecting)
                {
                    _CommandPortScopeChannels.SetBeginReceiveInvalidState();
                    return false;
                }

                ResetResponseValues();
                // The comparison ignores case, so "read" or "Get" also expect a payload. It must
                // run after ResetResponseValues, which clears this flag.
                if (operationID.ToUpper() == "READ" || operationID.ToUpper() == "GET")
                    _RXPayloadExpected = true;

                try
                {
                    FormatRequest(operationID, commandID);
                }
                catch (Exception e)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FORMAT_REQUEST, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return false;
                }

                try
                {
                    // LogTx replaces Environment.NewLine, while the comms log entry replaces
                    // "\r\n" explicitly. If either log write fails, the connection is dropped.
                    LogTx.Info(System.Text.Encoding.UTF8.GetString(_TXBuffer, 0, _TXBufferLength).Replace(Environment.NewLine, @"<CR+LF>"));
                    
                    RuntimeLog.LogEntry logEntry = RuntimeLog.CommsLog.AddEntry("TX ==> " + System.Text.Encoding.UTF8.GetString(_TXBuffer, 0, _TXBufferLength));
                    logEntry.Info = logEntry.Info.Replace("\r\n", "<CR+LF>");
                }
                catch (Exception e)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return false;
                }

                try
                {
                    _ChannelStatus.SetTXStarted(_TXBufferLength, SensorPortConstants.TRANSMIT_WARNING_MSEC);
                }
                catch (Exception e)
                {
                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return false;
                }

                try
                {
                    _Socket.BeginSend(_TXBuffer, 0, _TXBufferLength, SocketFlags.None, new AsyncCallback(this.OnSocketSendDataCallback), _Socket);
                }
                catch (Exception e)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_SEND, e);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Rewinds the stream to 0, so each request overwrites the previous one from the start of
        /// _TXBuffer.
        /// </summary>
        private void FormatByteRequest(Byte[] buffer, Int32 length)
        {
            _TXMemoryStream.Position = 0;
            _TXBufferLength = 0;

            _TXByteWriter.Write(buffer, 0, length);
            _TXBufferLength = length;
        }

        /// <summary>
        /// Builds the ASCII request line. For example, ("READ", "TEMP") becomes "READ TEMP\r\n",
        /// which is 4 + 1 + 4 + 2 = 11 bytes. Encoding.ASCII turns characters outside ASCII into
        /// '?'.
        /// </summary>
        private void FormatRequest(String operationID, String commandID)
        {
            Byte[] commandRequest;

            commandRequest = System.Text.Encoding.ASCII.GetBytes(operationID + " " + commandID + "\r\n");

            _TXMemoryStream.Position = 0;
            _TXBufferLength = 0;

            _TXByteWriter.Write(commandRequest, 0, commandRequest.Length);
            _TXBufferLength = commandRequest.Length;
        }

        /// <summary>
        /// Clears every RX parsing field for a new reply. The reader position is not changed here;
        /// the parser sets it once a payload is found.
        /// </summary>
        private void ResetResponseValues()
        {
            _RXParsingState = RXParsingStateType.RX_PREFIX;
            _RXPayloadExpected = false;
            _RXPayloadStartIndex = 0;
            _RXPayloadLength = 0;
            _RXBufferLength = 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the reply is not finished within
        /// RECEIVE_TIMED_OUT_MSEC of the send completing. It picks the partial-data or no-data
        /// error code from _RXBufferLength, then disconnects with CLOSED_RECEIVE_TIMED_OUT.
        /// </summary>
        private void OnRXTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.RXTimeout, true))
            {
                RuntimeError error = null;
                _RXTimeoutTimer.Enabled = false;

                if (_RXBufferLength > 0)
                {
                    error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA, "Timeout occured receiving data (partial data received)");
                }
                else
                {
                    error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA, "Timeout occured receiving data (no data received)");
                }

                Disconnect(ChannelStateType.CLOSED_RECEIVE_TIMED_OUT, error);
                return;
            }
        }

        /// <summary>
        /// Finishes the send, then sets up reception of the reply. Every check that fails
        /// disconnects, so the receive is started only after a complete send.
        /// </summary>
        private void OnSocketSendDataCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.TXCallback, true))
            {
                Socket client = null;

                client = (Socket)ar.AsyncState;
                if (client == null)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                try
                {
                    if (client.Connected == false)
                    {
                        RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }
                    // A send that reports fewer bytes than the whole request counts as a lost
                    // connection.
                    if (client.EndSend(ar) != _TXBufferLength)
                    {
                        RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG, "Asynch send incomplete");
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }
                }
                catch (Exception e)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED, e);
                    return;
                }

                if (ar.IsCompleted == false)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG, "Asynch received flat is not completed");
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                // Cleared here so the first receive writes at index 0 and the parser's byte counts
                // start from zero.
                _RXBufferLength = 0;

                try
                {
                    _ChannelStatus.SetTXCompleted();
                    _ChannelStatus.SetUnknownRXStarted(SensorPortConstants.RECEIVE_WARNING_MSEC);
                }
                catch (Exception e)
                {
                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                try
                {
                    // The entry starts as "RX <== ", and the receive callback fills in the reply
                    // text as it arrives.
                    _RXLogEntry = RuntimeLog.CommsLog.AddEntry("RX <== ");
                }
                catch (Exception e)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                // Enabled once for the whole reply, not once per chunk, and disabled only when
                // parsing ends, on a disconnect, or when the timer fires.
                _RXTimeoutTimer.Enabled = true;

                try
                {
                    using (new ScopeSentinel(_CommandPortScopeChannels.RXBegin, true))
                    {
                        // Asks for exactly 4 bytes, the length of both "OK\r\n" and "ERRO", so the
                        // RX_PREFIX step never sees more than 4 bytes.
                        client.BeginReceive(_RXBuffer, _RXBufferLength, 4, SocketFlags.None, new AsyncCallback(this.OnSocketReceiveDataCallback), _Socket);
                    }
                }
                catch (Exception e)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE, e);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles each chunk of the reply. It adds the chunk to _RXBuffer, updates the status and
        /// the log preview, and either asks for the number of bytes the parser still needs or, once
        /// that number is zero, ends the reply according to the final parsing state.
        /// </summary>
        private void OnSocketReceiveDataCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_CommandPortScopeChannels.RXCallback, true))
            {
                Socket client = null;
                int bytesToRead = 0;
                int bytesRead = 0;


                client = (Socket)ar.AsyncState;
                if (client == null)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL, "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                }

                try
                {
                    if (client.Connected == false)
                    {
                        RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED, "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }

                    bytesToRead = 0;
                    // EndReceive can return fewer bytes than were requested. The parser's
                    // shortfall branches handle that by asking again for the rest.
                    bytesRead = client.EndReceive(ar);

                    // A zero-byte read means the remote side closed the connection.
                    if (bytesRead <= 0)
                    {
                        RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_ZERO_BYTE_READ, "Client bytes read <= 0");
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }
                }
                catch (Exception e)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_END_RECEIVE, e);
                    return;
                }

                try
                {
                    _ChannelStatus.SetRXBytesReceived(bytesRead, SensorPortConstants.RECEIVE_WARNING_MSEC);
                }
                catch (Exception e)
                {
                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                // Grows the received count. The next BeginReceive appends at this new offset.
                _RXBufferLength += bytesRead;

                try
                {
                    if (_RXLogEntry != null)
                    {
                        // 67 is the 7 characters of "RX <== " plus 60. The preview keeps being
                        // rewritten while it is shorter than that. Once it is cut to 60 bytes plus
                        // "...", it is 70 characters long and stops changing. Expanding "\r\n"
                        // into "<CR+LF>" can also push it past 67 and freeze it early.
                        if (_RXLogEntry.Info.Length < 60 + 7)
                        {
                            if (_RXBufferLength <= 60)
                            {
                                _RXLogEntry.Info = "RX <== " + System.Text.Encoding.UTF8.GetString(_RXBuffer, 0, _RXBufferLength);
                            }
                            else
                            {
                                _RXLogEntry.Info = "RX <== " + System.Text.Encoding.UTF8.GetString(_RXBuffer, 0, 60) + "...";
                            }
                            _RXLogEntry.Info = _RXLogEntry.Info.Replace("\r\n", "<CR+LF>");
                        }
                    }
                }
                catch (Exception e)
                {
                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE, e);
                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                    return;
                }

                // Returns the number of bytes still needed. Zero means the reply is finished,
                // whether it succeeded or failed.
                bytesToRead = ParseResponseBytes();

                if (bytesToRead > 0)
                {
                    try
                    {
                        using (new ScopeSentinel(_CommandPortScopeChannels.RXBegin, true))
                        {
                            // Asks for exactly the number of bytes the parser requested, written
                            // just after the bytes already received.
                            client.BeginReceive(_RXBuffer, _RXBufferLength, bytesToRead, SocketFlags.None, new AsyncCallback(this.OnSocketReceiveDataCallback), _Socket);
                        }
                    }
                    catch (Exception e)
                    {
                        HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE, e);
                        return;
                    }
                    
                }
                else
                {
                    try
                    {
                        LogRx.Debug(System.Text.Encoding.UTF8.GetString(_RXBuffer, 0, _RXBufferLength).Replace(Environment.NewLine, @"<CR+LF>"));
                    }
                    catch (Exception e)
                    {
                        RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE, e);
                        Disconnect(ChannelStateType.CONNECTION_LOST, error);
                        return;
                    }

                    // The reply is finished: the log line is complete and the timeout is stopped
                    // before the result is dispatched.
                    _RXLogEntry = null;
                    _RXTimeoutTimer.Enabled = false;

                    switch (_RXParsingState)
                    {
                        // "OK\r\n" without a payload. _RXPayloadLength is 0, so handlers get a
                        // null reader.
                        case RXParsingStateType.RX_SUCCESS:
                            {
                                try
                                {
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception e)
                                {
                                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                try
                                {
                                    FireProtocolEvent(CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED);
                                }
                                catch (Exception e)
                                {
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }
                                break;
                            }
                        // Reached by both the plain payload form and the {length:...} encoded
                        // form. The reader is positioned at index 4 or 13.
                        case RXParsingStateType.RX_SUCCESS_WITH_PAYLOAD:
                            {
                                try
                                {
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception e)
                                {
                                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                try
                                {
                                    FireProtocolEvent(CommandProtocolEventType.COMMAND_RESPONSE_RECEIVED);
                                }
                                catch (Exception e)
                                {
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                break;
                            }
                        // An "ERROR ..." reply. It is reported as a NACK, and handlers get the
                        // text after "ERROR " as the payload.
                        case RXParsingStateType.RX_ERROR_WITH_PAYLOAD:
                            {
                                try
                                {
                                    _ChannelStatus.SetNACK();
                                }
                                catch (Exception e)
                                {
                                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                try
                                {
                                    FireProtocolEvent(CommandProtocolEventType.COMMAND_RESPONSE_FAILURE);
                                }
                                catch (Exception e)
                                {
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                break;
                            }
                        // Covers RX_ERROR_PREFIX, RX_ERROR_ENCODING, RX_ERROR, and any
                        // intermediate state that returned zero bytes to read. After the failure
                        // event fires, the connection is always dropped with a state-machine
                        // error.
                        default:
                            {
                                try
                                {
                                    _ChannelStatus.SetRXError();
                                }
                                catch (Exception e)
                                {
                                    _CommandPortScopeChannels.SetChannelStatusUpdateException();
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                try
                                {
                                    FireProtocolEvent(CommandProtocolEventType.COMMAND_RESPONSE_FAILURE);
                                }
                                catch (Exception e)
                                {
                                    RuntimeError error = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL, e);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, error);
                                    return;
                                }

                                RuntimeError stateError = RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE,
                                    "A unknown parsing state machine state was detected");
                                Disconnect(ChannelStateType.CONNECTION_LOST, stateError);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Parse the response bytes
        /// </summary>
        /// <returns>Number of bytes still to be received</returns>
        private Int32 ParseResponseBytes()
        {
            // Each case returns how many more bytes to request, and zero ends the reply. The
            // "fewer than needed" branches return only the shortfall and leave the state
            // unchanged, which covers short socket reads.
            using (new ScopeSentinel(_CommandPortScopeChannels.RXParsing, true))
            {
                Int32 bytesToRead = 0;

                switch (_RXParsingState)
                {
                    
                    case RXParsingStateType.RX_PREFIX:
                        {
                            // 4 is the length of both known prefixes, "OK\r\n" and "ERRO".
                            bytesToRead = 4;

                            if (_RXBufferLength < bytesToRead)
                            {
                                //Not enough data for prefix, return request for more data
                                return (bytesToRead - _RXBufferLength);
                            }
                            else if (_RXBufferLength == bytesToRead)
                            {
                                //Byte [0] - O
                                //Byte [1] - K
                                //Byte [2] - CR
                                //Byte [3] - LF
                                if ((_RXBuffer[0] == 'O') && (_RXBuffer[1] == 'K') && (_RXBuffer[2] == '\r') && (_RXBuffer[3] == '\n'))
                                {
                                    // Asks for one more byte, so the next step can check whether
                                    // byte 4 is '{', the start of an encoded payload.
                                    if (_RXPayloadExpected)
                                    {
                                        _RXParsingState = RXParsingStateType.RX_STANDARD_PAYLOAD;            //Success with payload
                                        return 1;
                                    }
                                    else
                                    {
                                        _RXParsingState = RXParsingStateType.RX_SUCCESS;                     //Success, no payload
                                        return 0;
                                    }
                                }
                                //Prefix ERRO - error response with payload
                                else if ((_RXBuffer[0] == 'E') && (_RXBuffer[1] == 'R') && (_RXBuffer[2] == 'R') && (_RXBuffer[3] == 'O'))
                                {
                                    // "ERRO" plus 5 bytes gives 9, the shortest error reply
                                    // accepted: "ERROR 123" before its CRLF.
                                    Log.Error("ParseResponseBytes - Parsing RX_ERROR_REMAINDER");
                                    _RXParsingState = RXParsingStateType.RX_ERROR_REMAINDER;
                                    return 5;
                                }
                                else
                                {
                                    // An unknown prefix ends parsing. The receive callback reports
                                    // a failure and disconnects.
                                    Log.Error("ParseResponseBytes - Unknown prefix, returning RX_ERROR_PREFIX");
                                    _RXParsingState = RXParsingStateType.RX_ERROR_PREFIX;
                                    return 0;
                                }
                            }
                            else
                            {
                                //Logic error, should not occur
                                return 0;
                            }
                        }
                        
                    // Reads one byte at a time until the reply ends in CRLF. For "ERROR 123\r\n",
                    // 9 bytes do not end in CRLF, and neither do 10; at 11 bytes the payload
                    // starts at index 6 and is 11 - 2 - 6 = 3 bytes long ("123").
                    case RXParsingStateType.RX_ERROR_REMAINDER:
                        {
                            //The payload starts after the ERROR prefix
                            //so it is delivered as a simple ASCII string

                            if ((_RXBufferLength >= 9) &&                   //ERROR 123
                                (_RXBuffer[_RXBufferLength - 2] == '\r') &&
                                (_RXBuffer[_RXBufferLength - 1] == '\n'))
                            {
                                Log.ErrorFormat("ParseResponseBytes - Error buffer: {0}", Encoding.UTF8.GetString(_RXBuffer, 0, _RXBufferLength));
                                
                                _RXParsingState = RXParsingStateType.RX_ERROR_WITH_PAYLOAD;
                                _RXPayloadStartIndex = 6;
                                _RXPayloadLength = _RXBufferLength - 2 - 6;
                                _RXByteReader.BaseStream.Position = _RXPayloadStartIndex;
                                return 0;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                    // Reached with exactly 5 bytes, since RX_PREFIX asked for 1 and a read that
                    // returns anything returns at least 1. Byte 4 is the first byte after
                    // "OK\r\n".
                    case RXParsingStateType.RX_STANDARD_PAYLOAD:
                        {
                            if (_RXBuffer[4] == '{')                            //"OK\r\n{...}\r\n" - encoding prefix found
                            {
                                _RXParsingState = RXParsingStateType.RX_ENCODING_PREFIX;
                                // Eight more bytes make 13, the fixed header "OK\r\n{LLLLLLL:".
                                return 8;
                            }
                            else                                                //"OK\r\n...\r\n" - no encoding prefix, payload added to OK
                            {
                                _RXParsingState = RXParsingStateType.RX_PAYLOAD_REMAINDER;
                                // Two more bytes make 7, the shortest plain reply: "OK\r\nA\r\n",
                                // with a one-byte payload.
                                return 2;
                            }
                        }
                    //Parsing of remaining payload for RX_STANDARD_PAYLOAD state
                    case RXParsingStateType.RX_PAYLOAD_REMAINDER:
                        {
                            // Until the buffer ends in CRLF, bytes are requested one at a time.
                            // For "OK\r\n42\r\n", 7 bytes end in "2\r", so one more is read; at 8
                            // bytes the payload is "42", of length 8 - 2 - 4 = 2.
                            if ((_RXBuffer[_RXBufferLength - 2] == '\r') &&
                                    (_RXBuffer[_RXBufferLength - 1] == '\n'))
                            {
                                _RXParsingState = RXParsingStateType.RX_SUCCESS_WITH_PAYLOAD;
                                _RXPayloadStartIndex = 4;
                                _RXPayloadLength = _RXBufferLength - 2 - 4;
                                _RXByteReader.BaseStream.Position = _RXPayloadStartIndex;
                                return 0;
                            }
                            else
                            {
                                return 1;
                            }
                        }
                    //Handle encoding prefix
                    case RXParsingStateType.RX_ENCODING_PREFIX:
                        {
                            // Header length: "OK\r\n" (4) + '{' (1) + seven length digits (7) +
                            // ':' (1) = 13.
                            bytesToRead = (4 + 1 + 7 + 1);
                            if (_RXBufferLength < bytesToRead)
                            {
                                //Request for more data - "OK\r\n{LLLLLLL:"
                                return (bytesToRead - _RXBufferLength);
                            }
                            else if ((_RXBufferLength == bytesToRead) && (_RXBuffer[12] == ':'))   //"OK\r\n{LLLLLLL:" - encoding prefix found
                            {
                                // The new array starts zeroed. The seven length characters at
                                // indices 5 to 11 are copied into positions 0 to 6, and the
                                // remaining bytes stay zero.
                                Byte[] buff = new byte[10];

                                //Size of the number in bytes
                                for (Int32 i = 0; i < 7; i++)
                                {
                                    buff[i] = _RXBuffer[5 + i];
                                }
                                buff[7] = 0;

                                _RXPayloadStartIndex = (4 + 1 + 7 + 1);

                                Int32 payloadLength;
                                // The upper limit is 1,000,000 - 13 - 3 = 999,984, so the header,
                                // the payload and "}\r\n" fit exactly in _RXBuffer. A non-numeric
                                // or negative length is also rejected.
                                if (!Int32.TryParse(Encoding.UTF8.GetString(buff), out payloadLength) ||
                                    (payloadLength < 0) ||
                                    (payloadLength > MAX_TX_BUFFER_LENGTH - _RXPayloadStartIndex - 3))
                                {
                                    _RXParsingState = RXParsingStateType.RX_ERROR_ENCODING;
                                    Log.Error("ParseResponseBytes - RX_ENCODING_PREFIX invalid payload length - RXParsingStateType.RX_ERROR_ENCODING");
                                    return 0;
                                }

                                _RXPayloadLength = payloadLength;
                                _RXParsingState = RXParsingStateType.RX_ENCODING_PAYLOAD;

                                // The extra 3 bytes are the closing "}\r\n" after the payload.
                                return (_RXPayloadLength + 3);
                            }
                            else
                            {
                                // Covers a colon missing at index 12.
                                _RXParsingState = RXParsingStateType.RX_ERROR_ENCODING;
                                Log.Error("ParseResponseBytes - RX_ENCODING_PREFIX in - RXParsingStateType.RX_ERROR_ENCODING");
                                return 0;
                            }
                        }
                    //"OK\r\n{LLLLLLL:PAYLOAD}\r\n" - PAYLOAD}\r\n
                    case RXParsingStateType.RX_ENCODING_PAYLOAD:
                        {
                            // For "OK\r\n{0000005:HELLO}\r\n", this is 13 + 5 + 3 = 21. The checks
                            // then expect '}' at index 18, '\r' at 19 and '\n' at 20.
                            bytesToRead = (4 + 1 + 7 + 1) + _RXPayloadLength + 3;

                            if (_RXBufferLength < bytesToRead)
                            {
                                //Request for more data - "PAYLOAD}\r\n"
                                return (bytesToRead - _RXBufferLength);
                            }
                            else if ((_RXBufferLength == bytesToRead) && (_RXBuffer[_RXBufferLength - 3] == '}') && (_RXBuffer[_RXBufferLength - 2] == '\r') && (_RXBuffer[_RXBufferLength - 1] == '\n'))
                            {
                                _RXParsingState = RXParsingStateType.RX_SUCCESS_WITH_PAYLOAD;
                                // _RXPayloadLength was already set in RX_ENCODING_PREFIX. Only the
                                // reader position has to move to index 13.
                                _RXByteReader.BaseStream.Position = _RXPayloadStartIndex;
                                return (0);
                            }
                            else
                            {
                                _RXParsingState = RXParsingStateType.RX_ERROR_ENCODING;
                                Log.Error("ParseResponseBytes - Error encoding payload, returning RXParsingStateType.RX_ERROR_ENCODING");
                                return 0;
                            }
                        }
                    // Any other state, including a result state, ends parsing as RX_ERROR. The
                    // receive callback then treats that as a failure and disconnects.
                    default:
                        {
                            Log.Error("ParseResponseBytes - Unknow state, returning RXParsingStateType.RX_ERROR");
                            _RXParsingState = RXParsingStateType.RX_ERROR;
                            return 0;
                        }
                }
            }
        }
    }
}
