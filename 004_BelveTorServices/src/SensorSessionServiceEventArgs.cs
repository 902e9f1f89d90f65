using System;
using BelveTor.Networking.Sockets;

namespace BelveTor.Services
{
    /// <summary>
    /// The session's state changed; Sensor is set only when it is running.
    /// </summary>
    public class SensorSessionServiceEventArgs : EventArgs
    {
        public SensorSessionServiceEventArgs(ServiceStateType serviceState, Sensor sensor)
        {
            ServiceState = serviceState;
            Sensor = sensor;
        }

        public ServiceStateType ServiceState { get; private set; }

        public Sensor Sensor { get; private set; }
    }

    /// <summary>
    /// A change set (device settings, inspection definition or inputs) arrived from the sensor.
    /// </summary>
    public class ChangeSetNotifierEventArgs : EventArgs
    {
        public ChangeSetNotifierEventArgs(ChangeSet changeSet)
        {
            ChangeSet = changeSet;
        }

        public ChangeSet ChangeSet { get; private set; }
    }
}
