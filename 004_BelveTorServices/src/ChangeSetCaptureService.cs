using System;
using BelveTor.Model;
using BelveTor.Model.ScopeServer;
using BelveTor.Networking.Sockets;

namespace BelveTor.Services
{
    public class ChangeSetCaptureServiceEventArgs : EventArgs
    {
        public ChangeSetCaptureServiceEventArgs(ChangeSet capturedChangeSet)
        {
            CapturedChangeSet = capturedChangeSet;
        }

        public ChangeSet CapturedChangeSet { get; private set; }
    }

    /// <summary>
    /// Receives the change sets the sensor sends on its synchronization channel and passes each
    /// on by what it changes: device settings, inspection definition or inspection inputs.
    /// </summary>
    public class ChangeSetCaptureService : PortServiceBase<SensorSynchronizationPort>
    {
        private volatile bool _ReceiveData = true;

        public event EventHandler<ChangeSetCaptureServiceEventArgs> NewDeviceSettingsReceived;
        public event EventHandler<ChangeSetCaptureServiceEventArgs> NewInspectionDefinitionReceived;
        public event EventHandler<ChangeSetCaptureServiceEventArgs> NewInspectionInputsReceived;

        public ChangeSetCaptureService()
            : base("Change Set Capture", new SensorSynchronizationPort("Change Set Capture", Scope.ChangeSetChannel),
                   () => ServicePortAssignments.ChangeSetChannel)
        {
            _Port.CaptureEvent += OnCaptureEvent;
        }

        /// <summary>
        /// The request handler's sequence number the session has reached.
        /// </summary>
        public uint ActiveSequenceNumber { get; set; }

        /// <summary>
        /// While false, received change sets are dropped.
        /// </summary>
        public bool ReceiveData
        {
            get { return _ReceiveData; }
            set { _ReceiveData = value; }
        }

        protected override void OnConnected()
        {
            _Port.BeginReceiveChangeSet(new ChangeSet());
        }

        /// <summary>
        /// The next change set is received only after this one is handled, so change sets are
        /// handled one after another.
        /// </summary>
        private void OnCaptureEvent(object sender, SynchronizationPortEventArgs e)
        {
            Handle(e.ReceivedChangeSet);
            _Port.BeginReceiveChangeSet(new ChangeSet());
        }

        private void Handle(ChangeSet changeSet)
        {
            if (!_ReceiveData)
            {
                return;
            }
            changeSet.Parse();
            EventHandler<ChangeSetCaptureServiceEventArgs> handler;
            switch (changeSet.ChangeSetType)
            {
                case ChangeSetType.DEVICE_SETTINGS:
                    handler = NewDeviceSettingsReceived;
                    break;
                case ChangeSetType.INSPECTION_DEFINITION:
                    handler = NewInspectionDefinitionReceived;
                    break;
                default:
                    handler = NewInspectionInputsReceived;
                    break;
            }
            if (handler != null)
            {
                handler(this, new ChangeSetCaptureServiceEventArgs(changeSet));
            }
        }
    }
}
