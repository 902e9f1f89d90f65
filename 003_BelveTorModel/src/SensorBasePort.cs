/*
 * Runs one TCP connection per port on a background thread. OpenConnection stores the target under
 * _ConnectionLock, marks the status CONNECTING and signals the thread. The thread then runs
 * Connect, which retries refused attempts until the time-out or a stop request, then publishes the
 * socket and reports CONNECTED. CloseConnection, Disconnect and HandleSocketException all end in
 * Close, where the _Disconnecting flag, taken under the lock, lets only one caller tear down a
 * given socket. A connect request made before StartThread stays signalled and is served once the
 * thread starts.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.ScopeServer;
using log4net;

namespace BelveTor.Model
{
    /// <summary>
    /// The TCP channel under each sensor port. The port thread makes the connection that
    /// OpenConnection asks for, trying again while the sensor refuses it until the time-out. The
    /// derived port sends and receives on _Socket and drops the channel through Disconnect; every
    /// change is reported through PortStateEvent.
    /// </summary>
    public abstract class SensorBasePort
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SensorBasePort));

        /// <summary>
        /// This is non-null only from a successful connect until Close clears it; both writes
        /// happen under _ConnectionLock.
        /// </summary>
        protected Socket _Socket;
        protected readonly ChannelStatus _ChannelStatus;
        /// <summary>
        /// True from the first Close until its teardown is done; IsConnected and
        /// HandleSocketException read it without the lock.
        /// </summary>
        protected volatile bool _Disconnecting;
        protected readonly ErrorLocationType _ErrorLocation;

        private readonly string _ChannelName;
        private readonly PortChannels _ScopeChannels;
        private readonly int _SocketTXBufferSizeBytes;
        private readonly int _SocketRXBufferSizeBytes;

        /// <summary>
        /// Guards _Socket, _Address and _ConnectTimeoutMsec, and keeps OpenConnection's check of
        /// the state together with its change to CONNECTING.
        /// </summary>
        private readonly object _ConnectionLock = new object();
        /// <summary>
        /// Auto-reset, so each signal wakes the port thread for one Connect. OpenConnection refuses
        /// while the state is CONNECTING, so at most one request is pending.
        /// </summary>
        private readonly AutoResetEvent _ConnectRequested = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset, so once set it stays set and ends both the thread's wait and every wait
        /// inside Connect; StartThread clears it.
        /// </summary>
        private readonly ManualResetEvent _StopRequested = new ManualResetEvent(false);
        private Thread _PortThread;
        /// <summary>
        /// Written by OpenConnection and read once per request by Connect, both under the lock.
        /// </summary>
        private string _Address;
        private int _ConnectTimeoutMsec;

        public event EventHandler<PortStateEventArgs> PortStateEvent;

        protected SensorBasePort(string channelName, ErrorLocationType errorLocation, PortChannels scopeChannels,
                                 int socketTXBufferSizeBytes, int socketRXBufferSizeBytes)
        {
            _ChannelName = channelName;
            _ErrorLocation = errorLocation;
            _ScopeChannels = scopeChannels;
            _SocketTXBufferSizeBytes = socketTXBufferSizeBytes;
            _SocketRXBufferSizeBytes = socketRXBufferSizeBytes;
            _ChannelStatus = new ChannelStatus(channelName, scopeChannels);
        }

        public ChannelStatus ChannelStatus
        {
            get { return _ChannelStatus; }
        }

        public bool IsConnected
        {
            // This is false while a close runs, even if the status still reads CONNECTED.
            get { return (_ChannelStatus.ChannelState == ChannelStateType.CONNECTED) && !_Disconnecting; }
        }

        /// <summary>Called on the port thread before each connection attempt.</summary>
        protected abstract void OnPreConnect();

        /// <summary>Called once the channel is connected, before CONNECTED is reported.</summary>
        protected abstract void OnChannelConnected();

        /// <summary>Called before the socket is closed.</summary>
        protected abstract void OnPreDisconnect();

        /// <summary>Called after the socket is closed.</summary>
        protected abstract void OnPostDisconnect();

        public void StartThread()
        {
            if (_PortThread != null)
            {
                return;
            }
            _StopRequested.Reset();
            _PortThread = new Thread(RunPortThread) { IsBackground = true, Name = _ChannelName };
            _PortThread.Start();
        }

        /// <summary>
        /// Ends the port thread, giving up a connection attempt in progress, and closes the
        /// channel.
        /// </summary>
        public void StopThread()
        {
            if (_PortThread == null)
            {
                return;
            }
            // Stop is signalled before Join, so a thread blocked in its wait or in a connect
            // attempt returns. The close runs after the join, so no new socket can appear
            // afterwards. It passes false, so no CLOSED event is fired.
            _StopRequested.Set();
            _PortThread.Join();
            _PortThread = null;
            CloseConnection(false);
        }

        /// <summary>
        /// Asks the port thread to connect to address:portNumber within timeoutMsec. A port that
        /// is connecting or connected refuses with CONNECTION_REFUSED_ALREADY_CONNECTED.
        /// </summary>
        public void OpenConnection(string address, int portNumber, int timeoutMsec)
        {
            using (new ScopeSentinel(_ScopeChannels.Connect, true))
            {
                bool alreadyConnected;
                lock (_ConnectionLock)
                {
                    // The check and the move to CONNECTING happen under one lock, so of two
                    // concurrent calls only one goes on.
                    alreadyConnected = (_ChannelStatus.ChannelState == ChannelStateType.CONNECTING) ||
                                       (_ChannelStatus.ChannelState == ChannelStateType.CONNECTED);
                    if (!alreadyConnected)
                    {
                        _Address = address;
                        _ConnectTimeoutMsec = timeoutMsec;
                        _ChannelStatus.SetConnecting(portNumber);
                    }
                }

                if (alreadyConnected)
                {
                    FirePortStateEvent(PortEventType.CONNECTION_REFUSED_ALREADY_CONNECTED);
                    return;
                }
                FirePortStateEvent(PortEventType.CONNECTING);
                // The signal comes only after CONNECTING is reported, so the thread's CONNECTED or
                // time-out event follows it.
                _ConnectRequested.Set();
            }
        }

        /// <summary>
        /// Closes the channel; CLOSED is reported only when firePortEvent is set.
        /// </summary>
        public void CloseConnection(bool firePortEvent)
        {
            Close(ChannelStateType.CLOSED_CONNECTION, null, firePortEvent);
        }

        /// <summary>
        /// Drops the channel into closedState. Only the first call for a connection acts.
        /// </summary>
        protected void Disconnect(ChannelStateType closedState, RuntimeError error)
        {
            Close(closedState, error, true);
        }

        /// <summary>
        /// A socket call failed: drops the channel with the error. Failures on a socket this port
        /// has already closed are the close itself and are ignored.
        /// </summary>
        protected void HandleSocketException(ChannelStateType closedState, ErrorCodeType errorCode, Exception exception)
        {
            if ((_Socket == null) || _Disconnecting)
            {
                return;
            }
            Disconnect(closedState, RuntimeError.Create(_ErrorLocation, errorCode, exception));
        }

        private void RunPortThread()
        {
            // WaitAny has no time-out here, so it returns 0 or 1. When both handles are set, the
            // lower index, the stop, wins and the loop ends.
            WaitHandle[] wakeUps = { _StopRequested, _ConnectRequested };
            while (WaitHandle.WaitAny(wakeUps) == 1)
            {
                Connect();
            }
        }

        private void Connect()
        {
            string address;
            int portNumber;
            int timeoutMsec;
            lock (_ConnectionLock)
            {
                address = _Address;
                portNumber = _ChannelStatus.PortNumber;
                timeoutMsec = _ConnectTimeoutMsec;
            }

            // This runs once per request, before the first attempt, not once per retry.
            OnPreConnect();
            Stopwatch elapsed = Stopwatch.StartNew();
            int remainingMsec;
            // With a 5000 ms time-out and 1200 ms gone, the next attempt may wait 3800 ms. A
            // time-out of zero or less makes no attempt and falls through to the time-out below.
            while ((remainingMsec = timeoutMsec - (int)elapsed.ElapsedMilliseconds) > 0)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.SendBufferSize = _SocketTXBufferSizeBytes;
                socket.ReceiveBufferSize = _SocketRXBufferSizeBytes;
                socket.NoDelay = true;
                try
                {
                    IAsyncResult connecting = socket.BeginConnect(address, portNumber, null, null);
                    // Index 1 means the connect finished, whether or not it succeeded, and
                    // EndConnect then throws on any failure. Index 0 (a stop) or a time-out closes
                    // the socket and leaves the loop for the check below.
                    if (WaitHandle.WaitAny(new[] { _StopRequested, connecting.AsyncWaitHandle }, remainingMsec) != 1)
                    {
                        socket.Close();
                        break;
                    }
                    socket.EndConnect(connecting);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    // No listener yet (the sensor may still be starting): wait and try again.
                    socket.Close();
                    FirePortStateEvent(PortEventType.CONNECTION_REFUSED_NO_LISTENER);
                    // Waits no longer than the time left and wakes at once on a stop; the loop
                    // then recomputes the time left.
                    _StopRequested.WaitOne(Math.Min(SensorPortConstants.CONNECTION_REFUSED_WAIT_MSEC, remainingMsec));
                    continue;
                }
                catch (Exception e)
                {
                    // Any other failure ends the attempts and takes the same path below as a
                    // time-out.
                    socket.Close();
                    RuntimeError.Create(_ErrorLocation, ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CONNECT, e);
                    break;
                }

                if (elapsed.ElapsedMilliseconds > SensorPortConstants.CONNECT_WARNING_MSEC)
                {
                    Log.Warn(_ChannelName + ": connecting took " + elapsed.ElapsedMilliseconds + " ms");
                }
                lock (_ConnectionLock)
                {
                    _Socket = socket;
                    _Disconnecting = false;
                }
                // The status reads CONNECTED before the derived port's setup and the event, so
                // handlers find IsConnected true.
                _ChannelStatus.SetConnected();
                OnChannelConnected();
                FirePortStateEvent(PortEventType.CONNECTED);
                return;
            }

            // WaitOne(0) only polls. A stop closes quietly, with no event.
            if (_StopRequested.WaitOne(0))
            {
                _ChannelStatus.SetClosed(ChannelStateType.CLOSED_CONNECTION);
                return;
            }
            _ChannelStatus.SetClosed(ChannelStateType.CONNECTION_TIMED_OUT);
            FirePortStateEvent(PortEventType.CONNECTION_TIMED_OUT);
        }

        private void Close(ChannelStateType closedState, RuntimeError error, bool firePortEvent)
        {
            Socket socket;
            lock (_ConnectionLock)
            {
                // Only the first caller for a connection goes on; later or concurrent calls, and
                // calls with no socket, return at once without an event.
                if (_Disconnecting || (_Socket == null))
                {
                    return;
                }
                _Disconnecting = true;
                // The teardown runs outside the lock, so the delay below doesn't block
                // OpenConnection or Connect.
                socket = _Socket;
            }

            using (new ScopeSentinel(_ScopeChannels.Disconnect, true))
            {
                if (error != null)
                {
                    Log.Warn(_ChannelName + " disconnected: " + error);
                }
                // Order: the status goes to CLOSING and the derived port cleans up while the
                // socket is still open, then come the shutdown, the delay and the close.
                _ChannelStatus.SetClosing();
                OnPreDisconnect();
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // Already reset by the peer.
                }
                // Lets the sensor see the shutdown before the socket goes away.
                Thread.Sleep(SensorPortConstants.DISCONNECTION_DELAY_MSEC);
                socket.Close();
                lock (_ConnectionLock)
                {
                    // Cleared before the flag drops, so once _Disconnecting is false again a new
                    // Close finds no socket and returns.
                    _Socket = null;
                }
                _ChannelStatus.SetClosed(closedState);
                OnPostDisconnect();
                _Disconnecting = false;
            }

            if (firePortEvent)
            {
                // Only a lost connection and a receive time-out have their own events; any other
                // state, CLOSED_CONNECTION for one, reports CLOSED.
                switch (closedState)
                {
                    case ChannelStateType.CONNECTION_LOST:
                        FirePortStateEvent(PortEventType.CONNECTION_LOST);
                        break;
                    case ChannelStateType.CLOSED_RECEIVE_TIMED_OUT:
                        FirePortStateEvent(PortEventType.CLOSED_RECEIVE_TIMED_OUT);
                        break;
                    default:
                        FirePortStateEvent(PortEventType.CLOSED);
                        break;
                }
            }
        }

        private void FirePortStateEvent(PortEventType eventType)
        {
            // Copied to a local so that a handler removed between the check and the call can't
            // leave a null to invoke.
            EventHandler<PortStateEventArgs> handler = PortStateEvent;
            if (handler != null)
            {
                handler(this, new PortStateEventArgs(eventType));
            }
        }
    }
}
