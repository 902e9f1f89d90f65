using BelveTor.Model;
using BelveTor.Model.Core;

namespace BelveTor.Services.SystemDebugLog
{
    /// <summary>
    /// The sensor's system debug log. Its channel is listed with the sensor's other channels;
    /// the session does not open it.
    /// </summary>
    public class SystemDebugLogService : SensorServiceBase
    {
        private readonly ChannelStatus _ChannelStatus = new ChannelStatus("System Debug Log", null);

        public SystemDebugLogService() : base("System Debug Log")
        {
            _ChannelStatus.SetPreClosed(ServicePortAssignments.SystemDebugLogChannel);
        }

        public ChannelStatus ChannelStatus
        {
            get { return _ChannelStatus; }
        }

        /// <summary>
        /// Whether debug information events are collected along with errors.
        /// </summary>
        public bool CollectDebugLogEvents { get; set; }

        public void StopService(bool isAborted)
        {
        }
    }
}
