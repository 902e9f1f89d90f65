using BelveTor.Model;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// Keeps RawDeviceStatus up to date from the sensor's device status channel.
    /// </summary>
    public class LiveDeviceStatusService : PortServiceBase<SensorDeviceStatusPort>
    {
        private readonly DeviceStatus _RawDeviceStatus = new DeviceStatus();

        public LiveDeviceStatusService()
            : base("Live Device Status", new SensorDeviceStatusPort("Live Device Status", Scope.LiveDeviceStatusChannel),
                   () => ServicePortAssignments.LiveDeviceStatusChannel)
        {
            _Port.FireCaptureEvents = true;
            _Port.CaptureEvent += OnCaptureEvent;
        }

        public DeviceStatus RawDeviceStatus
        {
            get { return _RawDeviceStatus; }
        }

        private void OnCaptureEvent(object sender, DeviceStatusPortEventArgs e)
        {
            _RawDeviceStatus.Update(e.BinaryReader, e.StreamLengthBytes);
        }
    }
}
