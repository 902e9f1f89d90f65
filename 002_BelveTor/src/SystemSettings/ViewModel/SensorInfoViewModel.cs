/*
 * Shows a sensor's identity and network values for binding and keeps one derived string, the
 * combined firmware version, current. Every property reads live from the controller passed in, so
 * the view model holds no copies of these values. The constructor subscribes to change events on
 * the firmware version, release type, build number and name values. An ActualValue change on any
 * of the first three raises a change notice for the combined string. A name change is copied into
 * the descriptor of the sensor held by the session service.
 */
using Ookii.Dialogs.Wpf;
using System.ComponentModel;
using BelveTor.Enums;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;
using BelveTor.SystemDebugLog;
using System.Windows;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Common.DeviceStatus;
using System.Windows.Threading;

namespace BelveTor.SystemSettings.ViewModel
{
    public class SensorInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of every value shown; set once in the constructor.
        /// </summary>
        private ISensorController _controller;
        public SensorInfoViewModel(ISensorController controller)
            : base()
        {
            _controller = controller;
            // Read once here, so a later change on the controller is not reflected.
            IsEmulator = _controller.IsEmulator;

            // Each subscription is guarded because a value the controller lacks is null; a missing
            // value then simply produces no notices.
            if (_controller.FirmwareVersionValue != null)
                _controller.FirmwareVersionValue.PropertyChanged += FirmwareVersionValue_PropertyChanged;

            if (_controller.ReleaseTypeValue != null)
                _controller.ReleaseTypeValue.PropertyChanged += ReleaseTypeValue_PropertyChanged;

            if (_controller.BuildNumberValue != null)
                _controller.BuildNumberValue.PropertyChanged += BuildNumberValue_PropertyChanged;

            if (_controller.NameValue != null)
                _controller.NameValue.PropertyChanged += SensorNameValue_PropertyChanged;
        }

        public bool IsEmulator
        {
            get;
            private set;
        }

        /* Hostname value */
        public StringValue NameValue
        {
            get
            {
                return _controller.NameValue;
            }
        }

        /* IP Address value */
        public StringValue IPAddressValue
        {
            get
            {
                return _controller.IPAddressValue;
            }
        }

        /* MAC Address value */
        public StringValue MACAddressValue
        {
            get
            {
                return _controller.MACAddressValue;
            }
        }

        /* Firmware version value */
        public StringValue FirmwareVersionValue
        {
            get
            {
                return _controller.FirmwareVersionValue;
            }
        }

        /// <summary>
        /// The firmware, release type and build number handlers all react only to ActualValue,
        /// since that is the part FirmwareVersionExtended reads.
        /// </summary>
        private void FirmwareVersionValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
                NotifyPropertyChanged(() => FirmwareVersionExtended);
        }

        private void ReleaseTypeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
                NotifyPropertyChanged(() => FirmwareVersionExtended);
        }

        private void BuildNumberValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
                NotifyPropertyChanged(() => FirmwareVersionExtended);
        }

        private void SensorNameValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs only when the session has a sensor with a descriptor; the descriptor is cast
            // directly to SensorDescriptor before the name is written.
            if ((e.PropertyName == "ActualValue") && (ApplicationService.Instance.VESensorSessionService.Sensor != null) &&
                (ApplicationService.Instance.VESensorSessionService.Sensor.Descriptor != null))
            {
                ((SensorDescriptor)ApplicationService.Instance.VESensorSessionService.Sensor.Descriptor).Name = NameValue.ActualValue;
            }
        }

        public string FirmwareVersionExtended
        {
            get
            {
                // All three parts must exist; if any is null the result is an empty string rather
                // than a partial version. For example, a firmware version and release type with no
                // build number still yields "".
                if ((_controller.FirmwareVersionValue != null) && (_controller.ReleaseTypeValue != null) && (_controller.BuildNumberValue != null))
                    return Versions.Format(_controller.FirmwareVersionValue.ActualValue, _controller.ReleaseTypeValue.ActualValue, _controller.BuildNumberValue.ActualValue);
                else
                    return "";
            }
        }
    }
}
