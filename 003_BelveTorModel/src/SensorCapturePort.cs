using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Timers;
using BelveTor.Common.Wrappers;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model
{
    /// <summary>
    /// Encapsulation of a TCP port used for receiving capture data (like images and logs) exported by the sensor.
    /// <para />
    /// Reception is asynchronous, so remote communication does not block GUI communication.
    /// <para />
    /// The port is implemented as a basic state machine.  The <paramref name="ReceiveStateType"/> controls the receive state,
    /// which goes from idle to receiving header, to receiving data, to finished.  Payloads that report an aborted capture
    /// end after the header.  A timeout timer guards the reception of the payload and disconnects the channel
    /// (<paramref name="ChannelStateType.CLOSED_RECEIVE_TIMED_OUT"/>) when it elapses.
    /// <para />
    /// The transmit side sends release frame requests to the sensor using a <paramref name="StandardImportHeader"/>.
    /// </summary>
    public class SensorCapturePort : SensorBasePort
    {
        #region SensorCapturePort private event
        public event System.EventHandler<CapturePortEventArgs> CaptureEvent;
        public event System.EventHandler<ReleasedFrameEventArgs> ReleasedFrameEvent;
        /// <summary>
        /// Copying the delegate to a local first avoids a race with unsubscribe between the null
        /// check and the call. An exception from a handler is caught by the caller and drops the
        /// connection.
        /// </summary>
        private void FireCaptureEvent()
        {
            System.EventHandler<CapturePortEventArgs> capEvent = CaptureEvent;
            if (capEvent != null)
            {
                using (new ScopeSentinel(_PublishScopeChannels.EventCapture, true))
                {
                    // Handlers receive the port's own header object and the caller's buffer, not
                    // copies. Both are reset when the next BeginReceive or disconnect happens, so
                    // handlers must copy what they keep.
                    capEvent.Invoke(this, new CapturePortEventArgs(_StandardExportHeader, this._RXBufferData));
                }
            }
        }
        private void FireReleasedFrameEvent(uint releasedFrameNumber)
        {
            System.EventHandler<ReleasedFrameEventArgs> capEvent = ReleasedFrameEvent;
            if (capEvent != null)
            {
                using (new ScopeSentinel(_PublishScopeChannels.EventReleaseFrame, true))
                {
                    capEvent.Invoke(this, new ReleasedFrameEventArgs(releasedFrameNumber));
                }
            }
        }
        #endregion

        #region SensorBasePort interface functions

        /// <summary>
        /// Called before connecting.
        /// <para/>
        /// Resets the receive entry counter, the receive buffers and the receive and transmit states.
        /// </summary>
        protected override void OnPreConnect()
        {
            // The entry flag is cleared so that a callback left over from an earlier connection is
            // seen as unpaired and does not carry over.
            System.Threading.Interlocked.Exchange(ref _BeginReceiveEntryCount, 0);

            //
            // Reset the state vars and buffers
            _RXBufferData = null;
            // The header buffer and state are reset before connecting so that a new connection
            // never resumes a half-read packet.
            _RXBufferHeader.Reset();
            _RXState = ReceiveStateType.IDLE;
            _TXState = TransmitStateType.IDLE;
        }

        /// <summary>
        /// Called when a socket has been established.
        /// </summary>
        protected override void OnChannelConnected()
        {
        }

        /// <summary>
        /// Called before disconnecting.
        /// </summary>
        protected override void OnPreDisconnect()
        {
            //
            // STEP 1: Reset the state machine and timer, release the network buffer
            _RXBufferHeader.Reset();
            // Only the reference to the caller's buffer is dropped; the caller owns that memory.
            _RXBufferData = null;

            // Disable timeout timers (as desired)
            this._RXTimeoutTimer.Enabled = false;

            // Setting IDLE makes IsReceiving false, so a receive callback still pending returns
            // without acting.
            this._RXState = ReceiveStateType.IDLE;
        }

        /// <summary>
        /// Called after disconnecting.
        /// </summary>
        protected override void OnPostDisconnect()
        {
        }
        #endregion

        #region Private Data

        /// <summary>
        /// The header of the packet that's currently being received.
        /// <para />
        /// This object is preserved between receiver state machine calls, so it must be persistent.
        /// 
        /// When new data comes in, this object is cleared and reused.
        /// </summary>
        private readonly StandardExportHeader _StandardExportHeader = new StandardExportHeader( );

        /// <summary>
        /// The header that is sent to the sensor when transmitting.
        /// </summary>
        private readonly StandardImportHeader _StandardImportHeader = new StandardImportHeader( );

        
        // Receive buffers
        /// <summary>
        /// The buffer that is used to store packet headers as they are received in flight.
        /// </summary>
        private readonly ReceiveBuffer _RXBufferHeader = new ReceiveBuffer(StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES);

        /// <summary>
        /// The buffer that is used to store the packet that is currently being receved with the header <paramref name="_RXBufferHeader"/>.
        /// This memory is managed by whatever object owns it, and represents memory that is meant to be shared with other objects.
        /// <para />
        /// This must be preserved between receiver function calls.
        /// </summary>
        private ReceiveBuffer _RXBufferData;
        
        /// <summary>
        /// The current state of the state machine that receieves new frames.
        /// </summary>
        private ReceiveStateType _RXState;

        /// <summary>
        /// Set when a socket receive is started and cleared by its callback, so that a callback without an
        /// associated receive call is detected.
        /// </summary>
        private int _BeginReceiveEntryCount;

        /// <summary>
        /// The receiver timeout timer.  This is used to timeout payload receptions.
        /// If the network delivery is interrupted before the entire payload is delivered,
        /// then this timeout will be used to break the connection in order to avoid stalling the communication channel.
        /// <para />
        /// This timer is activated as soon as the header is fully received.
        /// </summary>
        private System.Timers.Timer _RXTimeoutTimer = new System.Timers.Timer();
        
        // Transmit member vars
        /// <summary>
        /// The transmit buffer that is used when transmitting.
        /// <para />
        /// This should be defined as the maximum size of any buffer that is ever transmitted.
        /// <para />
        /// This object is only preserved between transmitter calls.
        /// </summary>
        private readonly byte[] _TXBuffer = new byte[StandardImportHeader.HEADER_SIZE_BYTES];

        /// <summary>
        /// The transmit state of this object.  This is used to determine if an import is currently being performed
        /// or not.
        /// <para />
        /// This object is only preserved between transmitter calls.
        /// </summary>
        private TransmitStateType _TXState;

        /// <summary>
        /// A memory stream, stored on the object, that was used for transmitting importing records.
        /// This must be preserved between transmit calls.
        /// </summary>
        private readonly MemoryStream _TXMemoryStream;


        /// <summary>
        /// A binary writer used for transmitting import data.  Associated with <paramref name="_TXMemoryStream"/>.
        /// <para />
        /// This must be preserved between transmit calls.
        /// </summary>
        private readonly BinaryWriter _TXBinaryWriter;
        private readonly ScopeServer.PublishACKPortChannels _PublishScopeChannels = null;
        #endregion

        #region Constructors and Destructors
        ///<summary>
        /// Constructor; sets name of instance, owner of instance, and error ID to report
        /// in case of error.
        ///</summary>
        ///<param name="channelName">String, name of instance</param>
        ///<param name="errorLocation">Enumerated value of <paramref name="ErrorLocationType"/>, owner of instance and error ID</param>
        public SensorCapturePort(String channelName,
                                     ErrorLocationType errorLocation,
                                     ScopeServer.PublishACKPortChannels publishPortScopeChannels,
                                     int socketTXBufferSizeBytes,
                                     int socketRXBufferSizeBytes)
            : base(channelName,
                    errorLocation,
                    publishPortScopeChannels,
                    socketTXBufferSizeBytes,
                    socketRXBufferSizeBytes)
        {
            this._PublishScopeChannels = publishPortScopeChannels;

            // The writer writes straight into the fixed-size _TXBuffer. A header larger than
            // HEADER_SIZE_BYTES would throw from the MemoryStream, because it cannot grow.
            _TXMemoryStream = new MemoryStream(this._TXBuffer);
            _TXBinaryWriter = new BinaryWriter(this._TXMemoryStream);

            // With AutoReset false, the timer fires at most once per enable. It is re-enabled for
            // each payload.
            this._RXTimeoutTimer.AutoReset = false;
            this._RXTimeoutTimer.Interval = SensorPortConstants.RECEIVE_TIMED_OUT_MSEC;
            this._RXTimeoutTimer.Enabled = false;
            this._RXTimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnRXTimeoutTimerElapsed);
        } // End constructor
        #endregion

        #region Transmitter state machine functions

        /// <summary>
        /// Sends one header asking the sensor to release the given frame. Returns false without
        /// sending if the port is not connected or a send is still in flight.
        /// </summary>
        public bool SendReleaseFrame(uint frameNumber)
        {
            using (new ScopeSentinel(_PublishScopeChannels.TXBegin, true))
            {
                // Make sure we've got a connection
                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED || _Disconnecting == true)
                {
                    _PublishScopeChannels.SetBeginTransmitInvalidState();
                    return false;
                }
                if (_Socket == null)
                {
                    _PublishScopeChannels.SetBeginTransmitNullSocket();
                    return false;
                }
                if (_Socket.Connected == false)
                {
                    _PublishScopeChannels.SetBeginTransmitSocketDisconnected();
                    return false;
                }
                if (this.IsTransmitting == true)
                {
                    _PublishScopeChannels.SetBeginTransmitAlreadyTransmitting();
                    return false;
                }

                // The state is set to TRANSMITTING only after the header is serialized. The
                // IsTransmitting check above is not atomic, so callers must not send from two
                // threads at once.
                this._TXState = TransmitStateType.IDLE;
                this._StandardImportHeader.PayloadType = StandardImportHeader.IMPORT_HEADER_RELEASE_EXPORTED_FRAME;
                this._StandardImportHeader.ReleaseFrameNumber = frameNumber;
                this._StandardImportHeader.PayloadInfoSizeBytes = 0;

                // The stream writes into _TXBuffer itself, so it is rewound before each header is
                // serialized. This overwrites the previous request, which the check above ensures
                // has finished sending.
                _TXMemoryStream.Position = 0;
                this._StandardImportHeader.ToStream(_TXBinaryWriter);
                _TXMemoryStream.Position = 0;

                this._TXState = TransmitStateType.TRANSMITTING_RELEASE_FRAME;
                _ChannelStatus.SetOverlappedTXStarted(this._StandardImportHeader.HeaderSizeBytes);

                try
                {
                    _Socket.BeginSend(
                        this._TXBuffer,
                        0,
                        this._StandardImportHeader.HeaderSizeBytes,
                        SocketFlags.None,
                        new AsyncCallback(this.OnSocketSendReleasedFrameCallback),
                        _Socket);
                }
                catch (Exception ex)
                {
                    _PublishScopeChannels.SetBeginTransmitException();
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED, ex);
                }

                // Returns true even when BeginSend threw. The exception is reported through
                // HandleSocketException, so true here means only that the send was attempted.
                return true;
            }
        } // End function
        private void OnSocketSendReleasedFrameCallback(IAsyncResult ar)
        {

            using (new ScopeSentinel(_PublishScopeChannels.TXCallback, true))
            {
                try
                {
                    // Retrieve the client socket from the state object.
                    Socket client = (Socket)ar.AsyncState;

                    if (client == null)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL,
                            "Client socket was null");
                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                        return;
                    }
                    if (client.Connected == false)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED,
                            "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                        return;
                    }

                    // Make sure the transmit was completed, otherwise the connection is dropped.
                    if (ar.IsCompleted == true)
                    {
                        int numBytesSent = client.EndSend(ar);
                        if (numBytesSent != this._StandardImportHeader.HeaderSizeBytes)
                        {
                            RuntimeError runtimeError = RuntimeError.Create(
                                this._ErrorLocation,
                                ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG,
                                "Asynch send incomplete");
                            Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                            return;
                        }
                        _ChannelStatus.SetOverlappedTXCompleted();
                        this._TXState = TransmitStateType.IDLE;
                        // Fire an event indicating the frame release was sent
                        FireReleasedFrameEvent(this._StandardImportHeader.ReleaseFrameNumber);
                    }
                    else
                    {
                        RuntimeError runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG,
                            "Asynch receive not completed");
                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    HandleSocketException(ChannelStateType.CONNECTION_LOST, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE, ex);
                }
            }
        }
        #endregion

        #region Receiver state machine functions

        /// <summary>
        /// Starts receiving a packet: the header first, then the payload into the given buffer.
        /// </summary>
        /// <param name="buffer">The buffer that receives the payload.</param>
        /// <remarks>
        /// The timeout timer starts counting after the header is received.
        /// </remarks>
        public bool BeginReceive(ReceiveBuffer buffer)
        {
            using (new ScopeSentinel(_PublishScopeChannels.RXBegin, true))
            {
                if (buffer == null)
                {
                    _PublishScopeChannels.SetReceiveBufferNull();
                    throw new ArgumentNullException("buffer");
                }

                // Make sure we've got a connection
                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED || _Disconnecting == true)
                {
                    _PublishScopeChannels.SetBeginReceiveInvalidState();
                    return false;
                }
                if (_Socket == null)
                {
                    _PublishScopeChannels.SetBeginReceiveNullSocket();
                    return false;
                }
                if (_Socket.Connected == false)
                {
                    _PublishScopeChannels.SetBeginReceiveSocketDisconnected();
                    return false;
                }
                if (this.IsReceiving == true)
                {
                    _PublishScopeChannels.SetBeginReceiveAlreadyReceiving();
                    return false;
                }

                // The state is IDLE while the buffers are prepared, so an error below leaves the
                // port not receiving.
                this._RXState = ReceiveStateType.IDLE;

                // Reset the export header helper object
                this._StandardExportHeader.Reset();

                // Expose the user's receive buffer, they pass it in, client handles all memory operations.
                this._RXBufferData = buffer;

                // Configure the receipt of the header
                try
                {
                    _RXBufferHeader.Prepare(StandardExportHeader.DEFAULT_EXPORT_HEADER_SIZE_BYTES);
                }
                catch (Exception ex)
                {
                    RuntimeError runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_ERROR_SEND_BUFFER_EXCEPTION_PREPARE,
                        ex);
                    _PublishScopeChannels.SetHeaderPrepareException();
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return false;
                }

                // A header size of zero or less could never complete, because a zero-byte read is
                // treated as a lost connection.
                if (this._RXBufferHeader.BytesNeeded <= 0)
                {
                    RuntimeError runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_ERROR_SEND_BUFFER_INVALID_BYTES_NEEDED,
                        "Internal error configuring the receive buffer.");
                    _PublishScopeChannels.SetHeaderBytesNeededUnderflow();
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return false;
                }

                // Configure the channel status bytes
                try
                {
                    // The warning time is 0 for the header because the sensor may wait any length
                    // of time before it sends the next packet.
                    _ChannelStatus.SetKnownRXStarted(this._RXBufferHeader.BytesExpected, 0);
                }
                catch (Exception ex)
                {
                    RuntimeError runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                        ex);
                    _PublishScopeChannels.SetChannelStatusUpdateException();
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return false;
                }

                // Configure the state machine
                this._RXState = ReceiveStateType.RECEIVING_HEADER;

                // Start the recieve chain
                if (this.TryBeginReceiveInternal(this._RXBufferHeader) == false)
                {
                    return false;
                }

                return true;
            }
        } // End method

        /// <summary>
        /// Starts an asynchronous socket receive into the remaining part of the given buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private bool TryBeginReceiveInternal(ReceiveBuffer buffer)
        {
            using (new ScopeSentinel(_PublishScopeChannels.RXBeginInternal, true))
            {
                // Set to 1 just before every socket receive; the callback swaps it back to 0 and
                // treats any other value as a callback with no matching receive. Setting it before
                // BeginReceive matters, because the callback can run on another thread before
                // BeginReceive returns.
                System.Threading.Interlocked.Exchange(ref _BeginReceiveEntryCount, 1);
                try
                {
                    _Socket.BeginReceive(
                        buffer.Buffer,
                        buffer.BytesReceived,
                        buffer.BytesNeeded,
                        SocketFlags.None,
                        new AsyncCallback(this.OnSocketReceiveBufferCallback),
                        _Socket);
                }
                catch (Exception ex)
                {
                    RuntimeError runtimeError = RuntimeError.Create(
                        _ErrorLocation,
                        ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_SEND,
                        ex);
                    _PublishScopeChannels.SetBeginReceiveException();
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return false;
                }
                return true;
            }
        }

        ///<summary>
        /// Timeout callback for the RX timeout timer.
        /// Reports whether no data or partial data was received in the current state and disconnects
        /// with <paramref name="ChannelStateType.CLOSED_RECEIVE_TIMED_OUT"/>.
        /// </summary>
        private void OnRXTimeoutTimerElapsed(object sender, ElapsedEventArgs e)
        {
            using (new ScopeSentinel(_PublishScopeChannels.RXTimeout, true))
            {
                RuntimeError runtimeError = null;
                this._RXTimeoutTimer.Enabled = false;
                // The timer is enabled only for the payload, so the header branches can run only
                // if something else enables it.
                if (this._RXState == ReceiveStateType.RECEIVING_HEADER)
                {
                    if (this._RXBufferHeader.BytesReceived > 0)
                    {
                        runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA,
                            "Timeout occurred while receiving data (partial data received)");
                        _PublishScopeChannels.SetReceiveTimeoutHeaderPartial();
                    }
                    else
                    {
                        runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA,
                            "Timeout occurred while receiving data (no data received)");
                        _PublishScopeChannels.SetReceiveTimeoutHeaderNone();
                    }
                }
                else if (this._RXState == ReceiveStateType.RECEIVING_DATA)
                {
                    if (this._RXBufferData.BytesReceived > 0)
                    {
                        runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA,
                            "Timeout occurred while receiving data (partial data received)");
                        _PublishScopeChannels.SetReceiveTimeoutDataPartial();
                    }
                    else
                    {
                        runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA,
                            "Timeout occurred while receiving data (no data received)");
                        _PublishScopeChannels.SetReceiveTimeoutDataNone();
                    }
                }
                else
                {
                    runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_UNKNOWN_STATE,
                        "Timeout occurred while receiving data (unknown state)");
                    _PublishScopeChannels.SetReceiveTimeoutStateUnknown();
                }

                // The timeout always disconnects, whatever the state, because a stalled stream can
                // no longer be brought back to a packet boundary.
                this.Disconnect(ChannelStateType.CLOSED_RECEIVE_TIMED_OUT, runtimeError);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each call handles one socket read and either posts the
        /// next read, finishes the packet, or disconnects.
        /// </summary>
        private void OnSocketReceiveBufferCallback(IAsyncResult ar)
        {
            using (new ScopeSentinel(_PublishScopeChannels.RXCallback, true))
            {
                Socket socket = null;

                int numBytesRead = 0;

                // A receive posted on an earlier connection may end after the port has connected
                // again; it belongs to the closed socket, so it must neither take the new
                // receive's entry flag nor drop the new connection.
                if (ar.AsyncState != _Socket)
                    return;

                // Check to see if the critical entry / entry allowed flag is set.  If it's not set, then it means that the callback that's 
                // running isn't it's pair on BeginReceive, which is a programming error (entered multiple times).
                if (System.Threading.Interlocked.Exchange(ref _BeginReceiveEntryCount, 0) != 1)
                {
                    RuntimeError runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_ERROR_ASYNCH_RECEIVE_CALLBACK_OVERLAPPED,
                        "Callback without an associated BeginReceive() call - is there a programming bug?");
                    _PublishScopeChannels.SetReceiveCallbackReEntered();
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return;
                }

                // Make sure we've got a connection
                if (_ChannelStatus.ChannelState != ChannelStateType.CONNECTED || _Disconnecting == true)
                    return;

                // Make sure we're receiving, if we're not then there's no reason to do anything
                if (this.IsReceiving == false)
                    return;

                // Try to grab the socket from the async state object
                socket = ar.AsyncState as Socket;
                if (socket == null)
                {
                    RuntimeError runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL,
                        "Client socket was null");
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return;
                }

                try
                {
                    if (socket.Connected == false)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED,
                            "Client socket no longer connected");
                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                        return;
                    }

                    int numBytesAvail = socket.Available;
                    // EndReceive must be called for every BeginReceive. It returns the count of
                    // bytes actually written into the buffer, which can be fewer than were asked
                    // for, so the state machine adds them up and asks again.
                    numBytesRead = socket.EndReceive(ar);

                    // A read of zero bytes means the remote side closed the connection. Treating
                    // it as data would post a new receive that returns zero again, over and over.
                    if (numBytesRead <= 0)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_LOST_ZERO_BYTE_READ,
                            "Client bytes read <= 0");
                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                        return;
                    }

                    try
                    {
                        _ChannelStatus.SetRXBytesReceived(
                            numBytesRead,
                            SensorPortConstants.RECEIVE_WARNING_MSEC);
                    }
                    catch (Exception ex)
                    {
                        RuntimeError runtimeError = RuntimeError.Create(
                            this._ErrorLocation,
                            ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                            ex);
                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                        return;
                    }

                    switch (this._RXState)
                    {
                        case ReceiveStateType.RECEIVING_HEADER:
                            // Add bytes received
                            this._RXBufferHeader.BytesReceived += numBytesRead;

                            if (this._RXBufferHeader.BytesNeeded > 0)
                            {
                                if (this.TryBeginReceiveInternal(this._RXBufferHeader) == false)
                                    return;
                            }
                            else
                            {
                                // Parse the header:
                                // First rewind the binary reader
                                this._RXBufferHeader.Reader.BaseStream.Position = 0;

                                // Construct the header from the help object
                                if (this._StandardExportHeader.FromStream(
                                    this._RXBufferHeader.Reader,
                                    this._RXBufferHeader.BytesReceived) == false)
                                {
                                    // Reset the receiver
                                    this._StandardExportHeader.Reset();
                                    // When the header fails to parse, the receiver goes back to
                                    // idle and the connection is dropped.
                                    this._RXState = ReceiveStateType.IDLE;
                                    this._RXBufferHeader.Reset();
                                    this._RXBufferData = null;

                                    try
                                    {
                                        _ChannelStatus.SetRXError();
                                    }
                                    catch (Exception ex)
                                    {
                                        RuntimeError runtimeError = RuntimeError.Create(
                                            this._ErrorLocation,
                                            ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                                            ex);
                                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                        return;
                                    }                                    
                                    Disconnect(ChannelStateType.CONNECTION_LOST, RuntimeError.Create(
                                        this._ErrorLocation,
                                        ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE,
                                        "Received header could not be parsed."));
                                    return;
                                }

                                try
                                {
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception ex)
                                {
                                    RuntimeError runtimeError = RuntimeError.Create(
                                        this._ErrorLocation,
                                        ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                                        ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                    return;
                                }

                                // Aborted payloads end with the header
                                if (this._StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_ABORTED
                                    || this._StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED
                                    || this._StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED
                                    || this._StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED)
                                {
                                    // The state must leave RECEIVING_HEADER before the event
                                    // fires, so a handler may call BeginReceive again from inside
                                    // the event. Otherwise IsReceiving would still be true and the
                                    // new receive would be refused.
                                    this._RXState = ReceiveStateType.IDLE;
                                    this._RXBufferHeader.Reset();
                                    this._RXBufferData = null;

                                    try
                                    {
                                        this.FireCaptureEvent();
                                    }
                                    catch (Exception ex)
                                    {
                                        RuntimeError runtimeError = RuntimeError.Create(
                                            this._ErrorLocation,
                                            ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE,
                                            ex);
                                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                        return;
                                    }
                                    return;
                                }

                                // Configure the payload receiver
                                this._RXBufferData.Prepare((int)this._StandardExportHeader.PayloadInfo.SizeBytes);
                                // A payload size of zero, or a prepare that leaves nothing to
                                // read, is treated as an internal error and drops the connection,
                                // because a zero-byte receive would look like a closed socket.
                                if (this._RXBufferData.BytesNeeded <= 0)
                                {
                                    this._RXTimeoutTimer.Enabled = false;
                                    this._StandardExportHeader.Reset();


                                    try
                                    {
                                        _ChannelStatus.SetRXError();
                                    }
                                    catch (Exception ex)
                                    {
                                        RuntimeError runtimeError = RuntimeError.Create(
                                            this._ErrorLocation,
                                            ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                                            ex);
                                        Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                        return;
                                    }
                                    
                                    this._RXState = ReceiveStateType.IDLE;

                                    RuntimeError badStateRuntimeError =
                                        RuntimeError.Create(
                                            this._ErrorLocation,
                                            ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE_ZERO_BYTES_NEEDED,
                                            "Internal error detected while preparing to receive data.");
                                    Disconnect(ChannelStateType.CONNECTION_LOST, badStateRuntimeError);
                                    return;
                                }

                                // Configure the channel status bytes
                                try
                                {
                                    _ChannelStatus.SetKnownRXStarted(
                                        this._RXBufferData.BytesExpected,
                                        SensorPortConstants.RECEIVE_WARNING_MSEC);
                                }
                                catch (Exception ex)
                                {
                                    RuntimeError runtimeError = RuntimeError.Create(
                                        this._ErrorLocation,
                                        ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                                        ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                    return;
                                }

                                // Move on to the next receiving stage
                                this._RXState = ReceiveStateType.RECEIVING_DATA;

                                // Start the rx timeout timer to time the payload
                                this._RXTimeoutTimer.Enabled = true;

                                
                                if (this.TryBeginReceiveInternal(this._RXBufferData) == false)
                                    return;
                            }
                            break;
                        case ReceiveStateType.RECEIVING_DATA:
                            // Add bytes received
                            this._RXBufferData.BytesReceived += numBytesRead;

                            // Check to see if we're done
                            if (this._RXBufferData.BytesNeeded > 0)
                            {
                                // Not done, keep on receiving
                                if (this.TryBeginReceiveInternal(this._RXBufferData) == false)
                                    return;
                            }
                            else
                            {
                                // The timer is stopped before the state changes and the event
                                // fires. Otherwise a timeout that fires late could disconnect
                                // after a packet had completed.
                                this._RXTimeoutTimer.Enabled = false; // Disable the rx timeout timer

                                // RECEIVING_FINISHED makes IsReceiving false, so a handler of the
                                // capture event may call BeginReceive for the next packet.
                                this._RXState = ReceiveStateType.RECEIVING_FINISHED;

                                //
                                // Update the status
                                try
                                {
                                    _ChannelStatus.SetRXCompleted();
                                }
                                catch (Exception ex)
                                {
                                    RuntimeError runtimeError = RuntimeError.Create(
                                        this._ErrorLocation,
                                        ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                                        ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                    return;
                                }

                                // Fire a packet event
                                try
                                {
                                    this.FireCaptureEvent();
                                } 
                                catch (Exception ex)
                                {
                                    RuntimeError runtimeError = RuntimeError.Create(
                                        this._ErrorLocation,
                                        ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE,
                                        ex);
                                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                    return;
                                }
                            }
                            break;
                        // Any state other than header or data here means the state machine is
                        // corrupt. The channel is dropped instead of guessing where the stream
                        // stands.
                        default:
                            this._RXTimeoutTimer.Enabled = false;
                            this._StandardExportHeader.Reset();

                            try
                            {
                                _ChannelStatus.SetRXError();
                            }
                            catch (Exception ex)
                            {
                                RuntimeError runtimeError = RuntimeError.Create(
                                    this._ErrorLocation,
                                    ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE,
                                    ex);
                                Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                                return;
                            }

                            this._RXState = ReceiveStateType.IDLE;

                            RuntimeError stateMachineRuntimeError = RuntimeError.Create(
                                this._ErrorLocation,
                                ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE,
                                "Invalid receive state detected");
                            Disconnect(ChannelStateType.CONNECTION_LOST, stateMachineRuntimeError);
                            break;
                    }
                }
                catch (Exception ex)
                {

                    RuntimeError runtimeError = RuntimeError.Create(
                        this._ErrorLocation,
                        ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_RECEIVE_CALLBACK,
                        ex);
                    Disconnect(ChannelStateType.CONNECTION_LOST, runtimeError);
                    return;
                } // End catch
            }
        }
        #endregion

        #region Public Functions

        public bool IsTransmitting
        {
            get { return this._TXState != TransmitStateType.IDLE; }
        }
        /// <summary>
        /// True only while a header or payload is in flight. IDLE and RECEIVING_FINISHED both allow
        /// a new BeginReceive.
        /// </summary>
        public bool IsReceiving
        {
            get { return (this._RXState == ReceiveStateType.RECEIVING_DATA || this._RXState == ReceiveStateType.RECEIVING_HEADER); }
        }
        public ReceiveStateType ReceiveState
        {
            get { return this._RXState; }
        }
        #endregion

        #region States
        /// <summary>
        /// An enumerated type.  Keeps track of the state of the reception portion of the virtual client.
        /// <para />
        /// Only header and data state are supported.
        /// </summary>
        public enum ReceiveStateType
        {
            IDLE,
            RECEIVING_HEADER,
            RECEIVING_DATA,
            RECEIVING_FINISHED,
        }

        /// <summary>
        /// An enumerated type.  Keeps track of the state of the transmission portion of the virtual client.
        /// Values include idle and transmitting.
        /// <para />
        /// Normally the TX state machine does not move through different stages.
        /// </summary>
        public enum TransmitStateType
        {
            IDLE,
            TRANSMITTING_RELEASE_FRAME,
        }
        #endregion
    } // End class
} // End namespace
