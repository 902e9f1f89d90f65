/*
 * Declares the sensor session service's scope channels and, in the partial Scope class, the
 * remaining shared channel sets alongside CommandChannel. Each static field builds its set when it
 * is initialized, and building a set registers it, so the scope server lists a set only once its
 * field exists.
 */
namespace BelveTor.Model.ScopeServer
{
    /// <summary>
    /// Scope channels of the sensor session: its start and stop, the ping before connecting, and
    /// the whole time it runs.
    /// </summary>
    public class SensorSessionServiceChannels : ScopeChannels
    {
        /// <summary>
        /// There are only four channels and no port base, since this set is not a port's.
        /// </summary>
        public SensorSessionServiceChannels(string name) : base(name)
        {
            Start = AddChannel("Start");
            Stop = AddChannel("Stop");
            Pinging = AddChannel("Pinging");
            Running = AddChannel("Running");
        }

        public ScopeChannel Start { get; private set; }

        public ScopeChannel Stop { get; private set; }

        public ScopeChannel Pinging { get; private set; }

        public ScopeChannel Running { get; private set; }

        /// <summary>
        /// Each of these counts under its own method name; two such calls show, for instance, as
        /// "SetStartWhenNotStopped x2".
        /// </summary>
        public void SetStartWithNullDescriptor()
        {
            Record();
        }

        public void SetStartWhenNotStopped()
        {
            Record();
        }

        public void SetStopWhenNotRunning()
        {
            Record();
        }

        public void SetStopWhenAlreadyStopping()
        {
            Record();
        }
    }

    public static partial class Scope
    {
        /// <summary>
        /// Seven port sets follow: two plain publish sets, four acknowledging publish sets and one
        /// command set, each printed under the heading given by its name.
        /// </summary>
        public static readonly SensorSessionServiceChannels SensorSessionService = new SensorSessionServiceChannels("Sensor Session Service");
        public static readonly PublishPortChannels LiveDeviceStatusChannel = new PublishPortChannels("Live Device Status Channel");
        public static readonly PublishPortChannels ChangeSetChannel = new PublishPortChannels("Change Set Channel");
        public static readonly PublishACKPortChannels LiveInspectionCaptureChannel = new PublishACKPortChannels("Live Inspection Capture Channel");
        public static readonly PublishACKPortChannels BackgroundInspectionCaptureChannel = new PublishACKPortChannels("Background Inspection Capture Channel");
        public static readonly PublishACKPortChannels InspectionLogsCaptureChannel = new PublishACKPortChannels("Inspection Logs Capture Channel");
        public static readonly PublishACKPortChannels SystemDebugLogChannel = new PublishACKPortChannels("System Debug Log Channel");
        public static readonly CommandPortChannels MaintenanceChannel = new CommandPortChannels("Maintenance Channel");
    }
}
