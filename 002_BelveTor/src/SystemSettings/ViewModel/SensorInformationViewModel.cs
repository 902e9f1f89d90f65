/*
 * Exposes a sensor controller's data values to a settings screen and turns their change
 * notifications into property changes on itself. The constructor subscribes to the firmware
 * version, release type, build number and name values. It then subscribes either to the live raw
 * device status, when global CRC is supported, or to the uptime and hour count values, and each
 * handler re-raises the property derived from its source. It also copies the allowed negotiation
 * speeds into a list and, when the sensor supports a VM bandwidth limit, mirrors that value and
 * its limits locally. Bandwidth edits are range-checked, then pushed at once or held while
 * HoldChanges is true and pushed when it turns false; commands refresh every value from the server
 * or open a modal edit dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common;
using BelveTor.Helpers;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// A class that encapsulates the data values for display in the System Settings view
    /// </summary>
// ReSharper disable once InconsistentNaming
    public class SensorInformationViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; every value-exposing property reads through it.
        /// </summary>
        private ISensorController _sensorController;
        /// <summary>
        /// Only passed on to the edit dialog's view model; not used otherwise here.
        /// </summary>
        private readonly IEventAggregator _aggregator;

        /// <summary>
        /// Snapshot of the allowed speeds taken in the constructor; later changes to that list
        /// value are not copied in.
        /// </summary>
        private List<EnumerationEntry> _possibleValues; 

        public StringValue NameValue
        {
            get { return _sensorController.NameValue; }
        }

        public StringValue IPAddressValue
        {
            get { return _sensorController.IPAddressValue; }
        }

        public StringValue SubnetMaskValue
        {
            get { return _sensorController.SubnetMaskValue; }
        }

        public StringValue GatewayValue
        {
            get { return _sensorController.GatewayValue; }
        }

        public StringValue MACAddressValue
        {
            get { return _sensorController.MACAddressValue; }
        }

        public StringValue ModelNumberValue
        {
            get { return _sensorController.ModelNumberValue; }
        }

        public StringValue SerialNumberValue
        {
            get { return _sensorController.SerialNumberValue; }
        }

        public StringValue FirmwareVersionValue
        {
            get { return _sensorController.FirmwareVersionValue; }
        }

        public StringValue BuildNumberValue
        {
            get { return _sensorController.BuildNumberValue; }
        }

        public Integer32Value HourCountDataValue
        {
            get { return _sensorController.HourCountValue; }
        }

        public int HourCountValue
        {
            // The same SupportsGlobalCRC choice decides, in the constructor, which change events
            // are watched, so the source read here matches the notifications raised for it.
            get { return _sensorController.SupportsGlobalCRC ? Convert.ToInt32(_sensorController.LiveDeviceStatusService.RawDeviceStatus.DeviceHourCount) : _sensorController.HourCountValue.ActualValue; }
        }

        public Integer32Value BootCountValue
        {
            get { return _sensorController.BootCountValue; }
        }

        /// <summary>
        /// If supported (i.e. if the sensor is compatible), return the global CRC
        /// </summary>
        public string GlobalCRCDisplayValue => _sensorController.SupportsGlobalCRC ? $"0x{_sensorController.LiveDeviceStatusService.RawDeviceStatus.LiveGlobalCRC:X8}" : string.Empty;
        
        /// <summary>
        /// Return true if the CRC should be displayed (i.e. if the sensor supports it)
        /// </summary>
        public bool ShowGlobalCRC => _sensorController.SupportsGlobalCRC;

        public TimeStampEntry UptimeValue
        {
            // With global CRC support a new TimeStampEntry is built from the live divisor and
            // ticks on every read, with zero for the last two arguments; otherwise the data
            // value's actual value is returned.
            get { return _sensorController.SupportsGlobalCRC ? new TimeStampEntry(_sensorController.LiveDeviceStatusService.RawDeviceStatus.DeviceUpTimeDivisor, _sensorController.LiveDeviceStatusService.RawDeviceStatus.DeviceUpTimeTicks, 0, 0) : _sensorController.UptimeValue.ActualValue; }
        }

        public TimeStampValue UptimeDataValue
        {
            // The underlying data value, which DataValues enumerates for refresh, as opposed to
            // the computed UptimeValue bound for display.
            get { return _sensorController.UptimeValue; }
        }

        public EnumerationValue MaxNegotiationSpeedValue
        {
            get { return _sensorController.MaxNegotiationSpeedValue; }
        }

        public EnumListValue AllowedMaxNegotiationSpeedListValue
        {
            get { return _sensorController.AllowedMaxNegotiationSpeedListValue; }
        }

        public EnumerationValue CurrentNegotiationSpeedValue
        {
            get { return _sensorController.CurrentNegotiationSpeedValue; }
        }

        public SensorInformationViewModel(ISensorController sensorController, IEventAggregator aggregator)
        {
            _sensorController = sensorController;
            _aggregator = aggregator;         
            // Each subscription is guarded because the controller may not provide that value;
            // FirmwareVersionExtended checks the same three values for null.
            if (_sensorController.FirmwareVersionValue != null)
            {
                _sensorController.FirmwareVersionValue.PropertyChanged += FirmwareVersionValue_PropertyChanged;
            }

            if (_sensorController.ReleaseTypeValue != null)
            {
                _sensorController.ReleaseTypeValue.PropertyChanged += ReleaseTypeValue_PropertyChanged;
            }

            if (_sensorController.BuildNumberValue != null)
            {
                _sensorController.BuildNumberValue.PropertyChanged += BuildNumberValue_PropertyChanged;
            }

            if (_sensorController.NameValue != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                _sensorController.NameValue.PropertyChanged += SensorNameValue_PropertyChanged;
            }

            // ReSharper disable once PossibleNullReferenceException
            if (_sensorController.SupportsGlobalCRC)
            {
                // Removing before adding keeps the handler from being attached twice to the same
                // status object; removing a handler that isn't attached has no effect.
                _sensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged -= RawDeviceStatus_PropertyChanged;
                _sensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged += RawDeviceStatus_PropertyChanged;
            }
            else
            {
                // Without global CRC, uptime and hour count come from these data values, so their
                // changes are watched instead of the raw status.
                if (_sensorController.UptimeValue != null)
                {
                    _sensorController.UptimeValue.PropertyChanged += UptimeValue_PropertyChanged;
                }

                if (_sensorController.HourCountValue != null)
                {
                    _sensorController.HourCountValue.PropertyChanged += HourCountValue_PropertyChanged;
                }
            }

            _possibleValues = new List<EnumerationEntry>();
            // Copies each pending entry by index into the list that PossibleValues returns.
            for (var i = 0; i < AllowedMaxNegotiationSpeedListValue.PendingValue.Count(); i++)
            {
                _possibleValues.Add(AllowedMaxNegotiationSpeedListValue.PendingValue[i]);
            }

            //get limits on VM bandwidth limit
            if (DoesSensorSupportVMBandwidthLimit)
            {               
                // Writes the backing field rather than the VMBandwidthLimit setter, so the initial
                // value is neither range-checked nor pushed back to the server.
                _vmBandwidthLimit = _sensorController.VMBandwidthLimit.PendingValue;
                VMBandwidthLimitMinLimit = _sensorController.VMBandwidthLimit.Limits.MinValue;
                VMBandwidthLimitMaxLimit = _sensorController.VMBandwidthLimit.Limits.MaxValue;
                
                NotifyPropertyChanged("VMBandwidthLimit");
                // Subscribed only when the feature is supported; otherwise VMBandwidthLimit keeps
                // its default of 100.
                _sensorController.VMBandwidthLimit.PropertyChanged += VMBandwidthLimit_PropertyChanged;
            }

            // Chosen once here; later changes to IsEmulator do not update the tooltip.
            _EditDialogToolTip = _sensorController.IsEmulator ? TextKey.SystemSettings_SensorInformation_EditDialogToolTip_NoEdits : TextKey.SystemSettings_SensorInformation_EditDialogToolTip;            
        }

        private void HourCountValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ActualValue changes matter; any other property name from the data value is
            // ignored.
            if (e.PropertyName == "ActualValue")
            {
                NotifyPropertyChanged(() => HourCountValue);
            }
        }

        private void UptimeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                NotifyPropertyChanged(() => UptimeValue);
            }
        }

        private void RawDeviceStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each raw status property to the property derived from it; both tick and divisor
            // changes affect UptimeValue, and unlisted names are ignored.
            switch (e.PropertyName)
            {
                case "LiveGlobalCRC":
                    NotifyPropertyChanged(() => GlobalCRCDisplayValue);
                    break;
                case "DeviceHourCount":
                    NotifyPropertyChanged(() => HourCountValue);
                    break;
                case "DeviceUpTimeTicks":
                    NotifyPropertyChanged(() => UptimeValue);
                    break;
                case "DeviceUpTimeDivisor":
                    NotifyPropertyChanged(() => UptimeValue);
                    break;
            }
        }


        private void VMBandwidthLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {
                // Updates the field directly, bypassing the setter, so a value that arrived from
                // the controller is not validated or pushed back out again.
                _vmBandwidthLimit = _sensorController.VMBandwidthLimit.PendingValue;
                NotifyPropertyChanged("VMBandwidthLimit");
                NotifyPropertyChanged("VMBandwidthLimitSliderValue");
            }
            else if (e.PropertyName == "Limits")
            {
                // The new limits take effect at the next range check in the VMBandwidthLimit
                // setter.
                VMBandwidthLimitMinLimit = _sensorController.VMBandwidthLimit.Limits.MinValue;
                VMBandwidthLimitMaxLimit = _sensorController.VMBandwidthLimit.Limits.MaxValue;
            }
        }

        /// <summary>
        /// Produced lazily on each enumeration; PullDataValues skips null entries. BuildNumberValue
        /// and ReleaseTypeValue are not in the sequence, so Refresh does not pull them.
        /// </summary>
        public IEnumerable<DataValue> DataValues
        {
            // ReSharper disable once UnusedVariable
            get
            {
                yield return NameValue;
                yield return IPAddressValue;
                yield return SubnetMaskValue;
                yield return GatewayValue;
                yield return MACAddressValue;
                yield return ModelNumberValue;
                yield return SerialNumberValue;
                yield return FirmwareVersionValue;
                yield return HourCountDataValue;
                yield return BootCountValue;
                yield return UptimeDataValue;
                yield return MaxNegotiationSpeedValue;
                yield return AllowedMaxNegotiationSpeedListValue;
                yield return CurrentNegotiationSpeedValue;
            }
            
        }

        
        /// <summary>
        /// FirmwareVersionExtended combines firmware version, release type and build number, so a
        /// change in any of the three re-raises it.
        /// </summary>
        void FirmwareVersionValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                NotifyPropertyChanged(() => FirmwareVersionExtended);
            }
        }

        void ReleaseTypeValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                NotifyPropertyChanged(() => FirmwareVersionExtended);
            }
        }

        void BuildNumberValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                NotifyPropertyChanged(() => FirmwareVersionExtended);
            }
        }

        void SensorNameValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copies the new name into the session sensor's descriptor only when a session sensor
            // and descriptor exist; the cast throws InvalidCastException if the descriptor is
            // another type.
            if ((e.PropertyName == "ActualValue") && (ApplicationService.Instance.VESensorSessionService.Sensor != null)
                && (ApplicationService.Instance.VESensorSessionService.Sensor.Descriptor != null))
            {
                ((SensorDescriptor)ApplicationService.Instance.VESensorSessionService.Sensor.Descriptor).Name = NameValue.ActualValue;
            }
        }

        /// <summary>
        /// Default used when the sensor has no VM bandwidth limit, since the constructor then never
        /// overwrites it.
        /// </summary>
        private int _vmBandwidthLimit = 100;
        public int VMBandwidthLimit
        {
            get { return _vmBandwidthLimit; }
            set
            {
                // Values equal to the current one or outside the inclusive limits are dropped with
                // no notification; with limits 10 to 100, setting 150 changes nothing and sends
                // nothing.
                if ((value != _vmBandwidthLimit) && IsVMBandwidthLimitValid(value))
                {
                    Set(() => VMBandwidthLimit, ref _vmBandwidthLimit, value);
                    // The slider value is derived from this one, so it is re-raised alongside it.
                    NotifyPropertyChanged("VMBandwidthLimitSliderValue");
                    SendVMBandwidthLimit();
                }
            }
        }


        //used for binding within the slider as it needs the limits in 0-10
        public int VMBandwidthLimitSliderValue
        {
            // Integer division, so a limit of 47 shows as slider position 4, and moving the slider
            // to 4 sets 40; the setter's range check still applies.
            get { return VMBandwidthLimit / 10; }
            set { VMBandwidthLimit = value * 10; } //note that as this is bound to the same variable it also sets the pending value
        }

        public int VMBandwidthLimitMinLimit { get; set; }
        public int VMBandwidthLimitMaxLimit { get; set; }

        private bool IsVMBandwidthLimitValid(int value)
        {
            // Both bounds are inclusive: a value equal to the min or max limit is accepted.
            if (value < VMBandwidthLimitMinLimit || value > VMBandwidthLimitMaxLimit) return false;
            return true;
        }

        private void SendVMBandwidthLimit()
        {
            // While held, only a flag is set; the push later sends whatever _vmBandwidthLimit
            // holds then, so several edits during a hold lead to one push of the last value.
            if (HoldChanges)
            {
                _HoldChangesPending = true;
                return;
            }

            PushVMBandwidthLimitValueToServer();
        }

        private void PushVMBandwidthLimitValueToServer()
        {
            // The local value becomes the pending value before the push, so the server receives
            // what the user chose.
            _sensorController.VMBandwidthLimit.PendingValue = VMBandwidthLimit;
            _sensorController.VMBandwidthLimit.PushValueToServer();
        }
       

        private bool _HoldChanges;
        private bool _HoldChangesPending;
        public bool HoldChanges
        {
            get { return _HoldChanges; }
            set
            {
                // ReSharper disable ExplicitCallerInfoArgument
                if (Set(() => HoldChanges, ref _HoldChanges, value))
                {
                    // Runs only when Set reports a change; turning the hold off with an edit owed
                    // pushes once and clears the flag, while turning it on does nothing more.
                    if (_HoldChangesPending && !value)
                    {
                        PushVMBandwidthLimitValueToServer();
                        _HoldChangesPending = false;
                    }
                }
            }

            // ReSharper enable ExplicitCallerInfoArgument
        }



        public string FirmwareVersionExtended
        {
            get
            {
                // Returns an empty string if any of the three source values is missing.
                if ((_sensorController.FirmwareVersionValue == null) || (_sensorController.ReleaseTypeValue == null) || (_sensorController.BuildNumberValue == null))
                {
                    return string.Empty;
                }
                return Versions.Format(_sensorController.FirmwareVersionValue.ActualValue, _sensorController.ReleaseTypeValue.ActualValue, _sensorController.BuildNumberValue.ActualValue);
            }
        }

        public EnumerationEntry ParameterValue
        {
            get => _sensorController.MaxNegotiationSpeedValue.PendingValue;
            // ReSharper disable once UnusedMember.Global
            set
            {
                // Choosing the current entry again neither pushes nor notifies; otherwise the
                // entry is pushed to the server before listeners are told.
                if (value == ParameterValue) return;
                _sensorController.MaxNegotiationSpeedValue.PendingValue = value;
                _sensorController.MaxNegotiationSpeedValue.PushValueToServer();
                NotifyPropertyChanged(() => ParameterValue);
            }
        }

        public List<EnumerationEntry> PossibleValues
        {
            get { return _possibleValues; }
        }
        

        public DelegateCommand RefreshCommand
        {
            // A new command is created on every read of this property.
            get { return new DelegateCommand(() => PullDataValues()); }
        }

        public void PullDataValues()
        {
            // Pulls each non-null value from the server, in the order DataValues yields them.
            foreach (var dataValue in DataValues)
            {
                if (dataValue != null)
                {
                    dataValue.PullValueFromServer();
                }
            }
        }

        public DelegateCommand EditDialogCommand
        {
            get
            {
                return new DelegateCommand(
                    (param) =>
                    {
                        // The parent stays blurred for the whole modal session, since ShowDialog
                        // blocks until the dialog closes.
                        PopUpHelper.BlurParent();
                        var vm = new SensorEditDialogTCPViewModel(_sensorController, _aggregator);
                        // This check reads the session service, while the command's can-execute
                        // predicate reads the controller's IsEmulator; the descriptor cast expects
                        // a SensorDescriptor.
                        if (!ApplicationService.Instance.VESensorSessionService.IsEmulator)
                        {
                            SensorDescriptor descriptor = (SensorDescriptor)ApplicationService.Instance.VESensorSessionService.Sensor.Descriptor;
                            vm.MaxSensorNameLength = (int)descriptor.MaxSensorNameLength;
                        }

                        var v = new SensorNeighborhood.View.SensorEditDialogView();

                        // The owner is set before ShowDialog so CenterOwner centers the dialog on
                        // the main window; the window's language is copied from it too.
                        v.Owner = System.Windows.Application.Current.MainWindow;

                        v.Language = System.Windows.Application.Current.MainWindow.Language;
                        v.DataContext = vm;
                        v.Owner = System.Windows.Application.Current.MainWindow;
                        v.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        v.ShowDialog();
                        v.Dispose();
                        // After disposing the view, collects, waits for finalizers and a full
                        // collection, then collects again to reclaim objects released by those
                        // finalizers.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.WaitForFullGCComplete();
                        GC.Collect();
                        PopUpHelper.UnBlurParent();
                    },
                    descriptor => !_sensorController.IsEmulator);
            }
        }
        
        //does sensor support VM bandwidth limit
        public bool DoesSensorSupportVMBandwidthLimit
        {
            get
            {
                // A missing controller means no support, rather than a null dereference.
                if (_sensorController == null)
                {
                    return false;
                }

                // Emulators never report support, whatever the controller's own flag says.
                return (!IsEmulator && _sensorController.SupportsVMBandwidthLimit);
            }
        }

        //is the sensor an emulator
        public bool IsEmulator
        {
            get { return _sensorController.IsEmulator; }
        }

        /// <summary>
        /// Fixed at construction from the controller's emulator flag.
        /// </summary>
        private TextKey _EditDialogToolTip;
        public TextKey EditDialogToolTip => _EditDialogToolTip;

    }
}
