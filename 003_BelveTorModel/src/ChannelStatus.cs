using System.ComponentModel;
using System.Diagnostics;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model
{
    /// <summary>
    /// The state and traffic of one sensor channel, for display. A transfer that takes longer
    /// than the warning time given when it started counts as a warning (a time of 0 never warns).
    /// </summary>
    public class ChannelStatus : INotifyPropertyChanged
    {
        private readonly object _Lock = new object();
        private readonly PortChannels _ScopeChannels;
        private readonly Stopwatch _TransferTimer = new Stopwatch();
        private int _TransferWarningMsec;
        private int _TXPendingBytes;
        private int _OverlappedTXPendingBytes;

        private ChannelStateType _ChannelState = ChannelStateType.CLOSED_CONNECTION;
        private int _PortNumber;
        private long _TXBytes;
        private long _RXBytes;
        private int _RXBytesExpected;
        private int _Warnings;
        private int _RXErrors;
        private int _NACKs;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The scope channels (null for a channel without a port) show whether it is connected.
        /// </summary>
        public ChannelStatus(string name, PortChannels scopeChannels)
        {
            Name = name;
            _ScopeChannels = scopeChannels;
        }

        public string Name { get; private set; }

        public ChannelStateType ChannelState { get { return _ChannelState; } }

        public int PortNumber { get { return _PortNumber; } }

        public long TXBytes { get { return _TXBytes; } }

        public long RXBytes { get { return _RXBytes; } }

        /// <summary>
        /// Bytes still to come in the current receive of known size.
        /// </summary>
        public int RXBytesExpected { get { return _RXBytesExpected; } }

        public int Warnings { get { return _Warnings; } }

        public int RXErrors { get { return _RXErrors; } }

        public int NACKs { get { return _NACKs; } }

        public void SetPreReserved(int portNumber)
        {
            SetState(ChannelStateType.RESERVED, portNumber);
        }

        public void SetPreClosed(int portNumber)
        {
            SetState(ChannelStateType.CLOSED_CONNECTION, portNumber);
        }

        public void SetConnecting(int portNumber)
        {
            SetState(ChannelStateType.CONNECTING, portNumber);
        }

        public void SetConnected()
        {
            SetState(ChannelStateType.CONNECTED, _PortNumber);
        }

        public void SetClosing()
        {
            SetState(ChannelStateType.CLOSING_CONNECTION, _PortNumber);
        }

        /// <summary>
        /// Ends the channel in the given closed state and drops any transfer in progress.
        /// </summary>
        public void SetClosed(ChannelStateType closedState)
        {
            lock (_Lock)
            {
                _TransferTimer.Reset();
                _RXBytesExpected = 0;
            }
            SetState(closedState, _PortNumber);
        }

        public void SetTXStarted(int bytes, int warningMsec)
        {
            lock (_Lock)
            {
                _TXPendingBytes = bytes;
                StartTransfer(warningMsec);
            }
        }

        public void SetTXCompleted()
        {
            lock (_Lock)
            {
                _TXBytes += _TXPendingBytes;
                _TXPendingBytes = 0;
                EndTransfer();
            }
            Notify("TXBytes");
        }

        /// <summary>
        /// A send that runs alongside a receive: it is counted, but not timed, so the receive's
        /// warning time goes on.
        /// </summary>
        public void SetOverlappedTXStarted(int bytes)
        {
            lock (_Lock)
            {
                _OverlappedTXPendingBytes = bytes;
            }
        }

        public void SetOverlappedTXCompleted()
        {
            lock (_Lock)
            {
                _TXBytes += _OverlappedTXPendingBytes;
                _OverlappedTXPendingBytes = 0;
            }
            Notify("TXBytes");
        }

        public void SetUnknownRXStarted(int warningMsec)
        {
            lock (_Lock)
            {
                _RXBytesExpected = 0;
                StartTransfer(warningMsec);
            }
        }

        public void SetKnownRXStarted(int bytes, int warningMsec)
        {
            lock (_Lock)
            {
                _RXBytesExpected = bytes;
                StartTransfer(warningMsec);
            }
            Notify("RXBytesExpected");
        }

        /// <summary>
        /// Data arrived: the wait for it is checked against its warning time, and the wait for
        /// the next data starts with the given one.
        /// </summary>
        public void SetRXBytesReceived(int bytes, int warningMsec)
        {
            lock (_Lock)
            {
                _RXBytes += bytes;
                _RXBytesExpected = (_RXBytesExpected > bytes) ? _RXBytesExpected - bytes : 0;
                EndTransfer();
                StartTransfer(warningMsec);
            }
            Notify("RXBytes");
        }

        public void SetRXCompleted()
        {
            lock (_Lock)
            {
                _RXBytesExpected = 0;
                _TransferTimer.Reset();
            }
            Notify("RXBytesExpected");
        }

        public void SetRXError()
        {
            lock (_Lock)
            {
                _RXErrors++;
                _RXBytesExpected = 0;
                _TransferTimer.Reset();
            }
            Notify("RXErrors");
        }

        /// <summary>
        /// The sensor refused the request (a valid reply, but not an OK).
        /// </summary>
        public void SetNACK()
        {
            lock (_Lock)
            {
                _NACKs++;
                _TransferTimer.Reset();
            }
            Notify("NACKs");
        }

        private void StartTransfer(int warningMsec)
        {
            _TransferWarningMsec = warningMsec;
            _TransferTimer.Restart();
        }

        private void EndTransfer()
        {
            if (_TransferTimer.IsRunning && (_TransferWarningMsec > 0) &&
                (_TransferTimer.ElapsedMilliseconds > _TransferWarningMsec))
            {
                _Warnings++;
            }
            _TransferTimer.Reset();
        }

        private void SetState(ChannelStateType state, int portNumber)
        {
            _ChannelState = state;
            _PortNumber = portNumber;
            if (_ScopeChannels != null)
            {
                _ScopeChannels.Connected.State = (state == ChannelStateType.CONNECTED);
            }
            Notify("ChannelState");
            Notify("PortNumber");
        }

        private void Notify(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
