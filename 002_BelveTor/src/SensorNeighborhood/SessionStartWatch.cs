using System;
using BelveTor.Services;

namespace BelveTor.SensorNeighborhood
{
    /// <summary>
    /// Watches the start a session makes next, for the sensor neighborhood's aborted connection
    /// dialog.
    /// </summary>
    public static class SessionStartWatch
    {
        /// <summary>
        /// Calls aborted with the session's reason when the start ends aborted; StopService
        /// reports SERVICE_SHUTTING_DOWN before it ends the start.
        /// </summary>
        public static void WhenAborted(SensorSessionService session, Action<string> aborted)
        {
            EventHandler<SensorSessionServiceEventArgs> started = null;
            started = (sender, e) =>
            {
                if (e.ServiceState == ServiceStateType.SERVICE_STARTING || e.ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN)
                    return;
                session.ServiceStateUpdated -= started;
                if (e.ServiceState == ServiceStateType.SERVICE_ABORTED)
                    aborted(session.ServiceStatusInfo);
            };
            session.ServiceStateUpdated += started;
        }
    }
}
