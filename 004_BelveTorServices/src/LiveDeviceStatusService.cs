/*
 * Each status block received on the port is handed to the DeviceStatus this service owns, on the
 * thread that raises the capture event. Three property changes are then passed on. A change to a
 * nonzero KickoffReason becomes KickoffEvent. Changes to UntriggeredChangesPending and
 * CalibrationState are raised again as this service's own PropertyChanged.
 */
using System;
using System.ComponentModel;
using BelveTor.Model;
using BelveTor.Model.Common.DeviceStatus;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// Keeps RawDeviceStatus up to date from the sensor's device status channel, and tells when
    /// the sensor starts or stops waiting for a trigger to show changes, and when its calibration
    /// state changes.
    /// </summary>
    public class LiveDeviceStatusService : PortServiceBase<SensorDeviceStatusPort>, INotifyPropertyChanged
    {
        private readonly DeviceStatus _RawDeviceStatus = new DeviceStatus();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The sensor reports that it is ending this client's connection.
        /// </summary>
        public event EventHandler<KickoffEventArgs> KickoffEvent;

        public LiveDeviceStatusService()
            : base("Live Device Status", new SensorDeviceStatusPort("Live Device Status", Scope.LiveDeviceStatusChannel),
                   () => ServicePortAssignments.LiveDeviceStatusChannel)
        {
            _Port.FireCaptureEvents = true;
            _Port.CaptureEvent += OnCaptureEvent;
            _RawDeviceStatus.PropertyChanged += OnRawDeviceStatusPropertyChanged;
        }

        public bool UntriggeredChangesPending
        {
            get { return _RawDeviceStatus.UntriggeredChangesPending; }
        }

        public SensorCalibrationState CalibrationState
        {
            // The cast does no range check, so a number SensorCalibrationState doesn't name passes
            // through as an unnamed value.
            get { return (SensorCalibrationState)_RawDeviceStatus.CalibrationState; }
        }

        private void OnRawDeviceStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EventHandler<KickoffEventArgs> kickoff = KickoffEvent;
            // Because DeviceStatus notifies only on a change, a reason repeated across updates
            // raises KickoffEvent once. A change back to 0 raises nothing.
            if (e.PropertyName == "KickoffReason" && _RawDeviceStatus.KickoffReason != 0 && kickoff != null)
            {
                kickoff(this, new KickoffEventArgs((KickoffReasonType)_RawDeviceStatus.KickoffReason));
            }
            PropertyChangedEventHandler handler = PropertyChanged;
            if ((e.PropertyName == "UntriggeredChangesPending" || e.PropertyName == "CalibrationState") && handler != null)
            {
                // The same args are passed on, so the property name matches this class's property
                // of the same name.
                handler(this, e);
            }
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
