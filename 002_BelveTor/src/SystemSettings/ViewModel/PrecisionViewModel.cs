/*
 * Keeps a number-of-decimal-digits setting, limited to 1 through 6, in step between the view, the
 * sensor controller's calibration settings and the shared FloatExtensions format value. User edits
 * from the spin and lost-focus commands go through the NumOfDecimalDigits setter, which checks the
 * value, stores it and sends it through the session service, disabling the action buttons and
 * marking that a change set is awaited. The buttons come back on once the session reports the send
 * request completed, either directly when no change set is awaited or when the device's new
 * settings arrive. Calibration setting changes refresh the value, update the format value and
 * raise PrecisionChanged. Subscriptions exist only when the feature is supported, and Dispose
 * removes them.
 */
using System;
using BelveTor.ViewModel;
using BelveTor.Services;
using Microsoft.Windows.Controls;
using BelveTor.ControlLibrary.CustomControls;
using System.Windows;
using BelveTor.Common.Extensions;
using System.Windows.Threading;

namespace BelveTor.SystemSettings.ViewModel
{
    public class PrecisionViewModel : ViewModelBase
    {
        private readonly ISensorController _sensorController;
        /// <summary>
        /// Cast from the constructor argument; a ViewModelBase of any other type makes the
        /// constructor throw InvalidCastException.
        /// </summary>
        readonly SystemSettingsViewModel _systemSettingVM;

        private ushort _numOfDecimalDigits;

        private const uint _minNumDecimalDigits = 1;
        private const uint _maxNumDecimalDigits = 6;

        /// <summary>
        /// True from SendNumDecimalDigits until the next NewDeviceSettingsReceived; it decides
        /// which of the two handlers re-enables the buttons.
        /// </summary>
        private bool _WaitingForChangeSet = false;

        public event EventHandler PrecisionChanged;
        private void FirePrecisionChangedEvent()
        {
            if (PrecisionChanged != null)
            {
                // Notify subscribers
                PrecisionChanged(this, EventArgs.Empty);
            }
        }

        public PrecisionViewModel(ISensorController controller, ViewModelBase systemSettingVM)
        {
            _sensorController = controller;
            _systemSettingVM = (SystemSettingsViewModel)systemSettingVM;

            // Without precision support no handlers are attached, so the value stays 0 and never
            // follows the device.
            if (_systemSettingVM.SupportsFeaturePrecision)
            {
                // Note: Do this first to support new device settings set message
                _numOfDecimalDigits = _sensorController.CalibrationSettings.PrecisionDecimalDigits;
                NotifyPropertyChanged("NumOfDecimalDigits");

                ApplicationService.Instance.VESensorSessionService.CalibrationSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(CalibrationSettings_PropertyChanged);
                ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SensorSession_PropertyChanged);
                _sensorController.NewDeviceSettingsReceived += new EventHandler<ChangeSetNotifierEventArgs>(_sensorController_NewDeviceSettingsReceived);
            }
        }

        void SensorSession_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Invoke(new Action(() =>
            {
                if (e.PropertyName == "IsCalibrationSendRequestCompleted")
                {
                    if (ApplicationService.Instance.VESensorSessionService.IsCalibrationSendRequestCompleted)
                    {
                        // When a change set is awaited, re-enabling is left to
                        // _sensorController_NewDeviceSettingsReceived, so the buttons stay off
                        // until the device reports its settings.
                        if (!_WaitingForChangeSet)
                        {
                            // Wrote no information to device so re-enable iff process completed
                            ActionButtonsEnabled = true;
                        }
                    }
                }
            }), null);
        }

        void _sensorController_NewDeviceSettingsReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            // Enable if set request completed since waiting for change information to arrive
            if (ApplicationService.Instance.VESensorSessionService.IsCalibrationSendRequestCompleted)
            {
                if (_WaitingForChangeSet)
                {
                    ActionButtonsEnabled = true;
                }
            }

            // Cleared in every case, so if settings arrive before the send completes, the later
            // completion notice in SensorSession_PropertyChanged finds the flag false and enables
            // the buttons there.
            _WaitingForChangeSet = false;
        }

        void CalibrationSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Invoke(new Action(() =>
            {
                if (e.PropertyName == "PrecisionDecimalDigits")
                {
                    // Takes the device value directly into the field, bypassing the setter, so it
                    // is neither checked against the range nor sent back to the device.
                    _numOfDecimalDigits = _sensorController.CalibrationSettings.PrecisionDecimalDigits;
                    FloatExtensions.numPlacesAfterDecimalPoint = _numOfDecimalDigits;
                    NotifyPropertyChanged("NumOfDecimalDigits");

                    // Notify subscribers that VM changed state
                    FirePrecisionChangedEvent();
                }
            }), null);
        }

        public bool SupportsFeaturePrecision
        {
            get { return _systemSettingVM.SupportsFeaturePrecision; }
        }

        public new void Dispose()
        {
            // The controller handler below is removed even when the service is gone; removing a
            // handler that was never added, as when the feature is unsupported, does nothing.
            if (ApplicationService.Instance != null && ApplicationService.Instance.VESensorSessionService != null)
            {
                ApplicationService.Instance.VESensorSessionService.CalibrationSettings.PropertyChanged -= CalibrationSettings_PropertyChanged;
                ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged -= SensorSession_PropertyChanged;
            }
            _sensorController.NewDeviceSettingsReceived -= _sensorController_NewDeviceSettingsReceived;
            base.Dispose();
        }

        private bool IsNumDecialDigitsValid(ushort value)
        {
            // Inclusive range: 1 and 6 pass, 0 and 7 fail.
            if ((value < _minNumDecimalDigits) || (value > _maxNumDecimalDigits))
            {
                return false;
            }

            return true;
        }

        private void SendNumDecimalDigits()
        {
            // Disabling first makes the NumOfDecimalDigits setter refuse further edits until a
            // handler re-enables the buttons.
            ActionButtonsEnabled = false;
            _WaitingForChangeSet = true;

            ApplicationService.Instance.VESensorSessionService.SetPrecisionDecimalDigits(_numOfDecimalDigits);
            // Do this immediately so number is shown even if disconnected
            // Note: New device settings received handler will fire when number changes
            FloatExtensions.numPlacesAfterDecimalPoint = _numOfDecimalDigits;
        }

        #region Properties
        public ushort NumOfDecimalDigits
        {
            get { return _numOfDecimalDigits; }
            set
            {
                // While a send is in progress, edits are refused and the view is told to read back
                // the stored value.
                if (ActionButtonsEnabled)
                {
                    // Equal or out-of-range values, such as 0 or 7, are dropped without sending
                    // anything.
                    if ((value != _numOfDecimalDigits) && IsNumDecialDigitsValid(value))
                    {
                        // The field must be updated before SendNumDecimalDigits, which reads it to
                        // build the request.
                        Set(() => NumOfDecimalDigits, ref _numOfDecimalDigits, value);

                        SendNumDecimalDigits();
                    }
                }
                else
                {
                    // View is editing so update it back to the current value
                    NotifyPropertyChanged("NumOfDecimalDigits");
                }
            }
        }

        private bool _ActionButtonsEnabled = true;
        public bool ActionButtonsEnabled
        {
            get { return _ActionButtonsEnabled; }
            set
            {
                // Only a real change notifies and pumps the dispatcher; Dispatcher.Invoke is
                // synchronous, so the setter returns only after work queued above ContextIdle
                // priority has run.
                if (_ActionButtonsEnabled != value)
                {
                    _ActionButtonsEnabled = value;
                    this.NotifyPropertyChanged("ActionButtonsEnabled");

                    // Call magic function to process user input destined to this command and 
                    // and update the Text Box condition to Enabled
                    Application.Current.Dispatcher.Invoke(delegate { },
                        System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
        }
        #endregion

        #region Commands

        public DelegateCommand<SpinEventArgs> NumDecialDigitsSpinCommand
        {
            get
            {
                // A new command object is built on each read of the property.
                return new DelegateCommand<SpinEventArgs>(param =>
                {
                    // Example: decreasing from 1 gives 0 and increasing from 6 gives 7; both fail
                    // the check, so the value stays at the limit.
                    int val = ((param.Direction == SpinDirection.Increase) ? NumOfDecimalDigits + 1 : NumOfDecimalDigits - 1);

                    if (IsNumDecialDigitsValid((ushort)val))
                    {
                        NumOfDecimalDigits = (ushort)val;
                    }
                });
            }
        }

        public DelegateCommand NumDecialDigitsLostFocusCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    // Does nothing unless the event source is a NumericTextBox.
                    NumericTextBox thisControl = (param as RoutedEventArgs).Source as NumericTextBox;
                    if (thisControl != null)
                    {
                        uint txtValue = 0;
                        // A parsed number goes through the setter, which applies the same range
                        // and busy checks as the spin command.
                        if (uint.TryParse(thisControl.Text, out txtValue))
                        {
                            NumOfDecimalDigits = (UInt16)txtValue;
                        }
                        else
                        {
                            // Recover by setting field text to value
                            thisControl.Text = Convert.ToString(NumOfDecimalDigits);
                            NotifyPropertyChanged("NumberOfDecimalDigits");
                        }
                    }
                });
            }
        }

        #endregion
    }
}
