using System;

namespace BelveTor.Model.Core
{
    /// <summary>
    /// A service of the sensor session reporting progress or a failure.
    /// </summary>
    public class ServiceEventArgs : EventArgs
    {
        public ServiceEventArgs(string serviceName, string info, bool isFailure)
        {
            ServiceName = serviceName;
            Info = info;
            IsFailure = isFailure;
        }

        public string ServiceName { get; private set; }

        public string Info { get; private set; }

        public bool IsFailure { get; private set; }
    }
}
