using System;
using BelveTor.Model;
using BelveTor.Model.Core;

namespace BelveTor.Services
{
    /// <summary>
    /// A session service that receives from one of the sensor's channels: it connects its port
    /// to the sensor (on the channel's port number at that time) when started and closes it when
    /// stopped.
    /// </summary>
    public abstract class PortServiceBase<TPort> : SensorServiceBase where TPort : SensorBasePort
    {
        protected readonly TPort _Port;
        private readonly Func<int> _PortNumber;

        protected PortServiceBase(string serviceName, TPort port, Func<int> portNumber) : base(serviceName)
        {
            _Port = port;
            _PortNumber = portNumber;
            _Port.ChannelStatus.SetPreClosed(portNumber());
            _Port.PortStateEvent += OnPortStateEvent;
        }

        public ChannelStatus ChannelStatus
        {
            get { return _Port.ChannelStatus; }
        }

        public void StartService(string address)
        {
            _Port.OpenConnection(address, _PortNumber(), SensorPortConstants.CONNECT_TIMED_OUT_MSEC);
        }

        /// <summary>
        /// Closes the channel, reporting CLOSED so that a request still waiting on it ends.
        /// </summary>
        public void StopService(bool isAborted)
        {
            _Port.CloseConnection(true);
        }

        public override void StartThreads()
        {
            base.StartThreads();
            _Port.StartThread();
        }

        public override void StopThreads()
        {
            _Port.StopThread();
            base.StopThreads();
        }

        /// <summary>
        /// Called on the port's thread once the channel is connected.
        /// </summary>
        protected virtual void OnConnected()
        {
        }

        private void OnPortStateEvent(object sender, PortStateEventArgs e)
        {
            if (e.EventType == PortEventType.CONNECTED)
            {
                OnConnected();
            }
            else if (e.EventType == PortEventType.CONNECTION_LOST || e.EventType == PortEventType.CLOSED_RECEIVE_TIMED_OUT ||
                     e.EventType == PortEventType.CONNECTION_TIMED_OUT)
            {
                FireServiceEvent("Channel " + e.EventType, true);
            }
        }
    }
}
