namespace BelveTor.SystemSettings.ViewModel
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Microsoft.Windows.Controls;
    using BelveTor.Common;
    using BelveTor.Common.Collections;
    using BelveTor.ControlLibrary.CustomControls;
    using BelveTor.Model.Values;
    using BelveTor.Services;
    using BelveTor.ViewModel;

    /// <summary>
    /// Class to control interactions with the sensor discreet I/O
    /// </summary>
    public class DiscreetIOViewModel : ViewModelBase
    {
        /// <summary>
        /// The sensor controller
        /// </summary>
        private readonly ISensorController _sensorController;

        /// <summary>
        /// The collection of pin view models
        /// </summary>
        private readonly IBulkObservableCollection<DiscreetIOPinViewModel> _pinViewModels;

        /// <summary>
        /// Command to check the visibility of the UI element (expander)
        /// </summary>
        private DelegateCommand _CheckVisibilityCommand;

        /// <summary>
        /// Holds whether the UI Element is currently visible
        /// </summary>
        private bool _UIElementVisible;
        private bool _enableMinHoldReadyTime;
        private uint _minHoldReadyTime = 20;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscreetIOViewModel"/> class.
        /// </summary>
        /// <param name="sensorController">The <see cref="ISensorController"/> sensor controller.</param>
        public DiscreetIOViewModel(ISensorController sensorController)
        {
            _sensorController = sensorController;
            _pinViewModels = new BulkObservableCollection<DiscreetIOPinViewModel>(from o in sensorController.DIO_InfoList
                                                                                  select new DiscreetIOPinViewModel(sensorController, o));
            // The hold ready time fields are filled and subscribed only when the sensor supports
            // the feature; otherwise the limits stay 0, so only 0 passes the range check.
            if (DoesSensorSupportMinHoldReadyTime)
            {
                _enableMinHoldReadyTime = _sensorController.MinimumHoldReadyTimeEnabled.PendingValue;
                _minHoldReadyTime = _sensorController.MinimumHoldReadyTime.PendingValue;
                // Limits must be read before any user edit, because IsMinimumHoldReadyTimeValid
                // compares against these cached values.
                MinimumHoldReadyTimeMinLimit = _sensorController.MinimumHoldReadyTime.Limits.MinValue;
                MinimumHoldReadyTimeMaxLimit = _sensorController.MinimumHoldReadyTime.Limits.MaxValue;
                NotifyPropertyChanged(nameof(EnableMinHoldReadyTime));
                NotifyPropertyChanged(nameof(MinimumHoldReadyTime));
                // Subscribing keeps this view model in step with values changed elsewhere; the
                // handlers write the fields directly so no value is pushed back to the sensor.
                _sensorController.MinimumHoldReadyTimeEnabled.PropertyChanged += MinimumHoldReadyTimeEnabled_PropertyChanged;
                _sensorController.MinimumHoldReadyTime.PropertyChanged += MinimumHoldReadyTime_PropertyChanged;
            }
        }

        void MinimumHoldReadyTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {
                // The field is written directly, bypassing the setter, so a value coming from the
                // controller is neither range-checked nor sent back.
                _minHoldReadyTime = _sensorController.MinimumHoldReadyTime.PendingValue;
                NotifyPropertyChanged(nameof(MinimumHoldReadyTime));
            }
            else if (e.PropertyName == "Limits")
            {
                // Limits are copied without raising change notifications, so bindings to the limit
                // properties do not update here.
                MinimumHoldReadyTimeMinLimit = _sensorController.MinimumHoldReadyTime.Limits.MinValue;
                MinimumHoldReadyTimeMaxLimit = _sensorController.MinimumHoldReadyTime.Limits.MaxValue;
            }
        }

        void MinimumHoldReadyTimeEnabled_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingValue")
            {

                _enableMinHoldReadyTime = _sensorController.MinimumHoldReadyTimeEnabled.PendingValue;
                NotifyPropertyChanged(nameof(EnableMinHoldReadyTime));
            }
        }

        /// <summary>
        /// Gets the sensor controller.
        /// </summary>
        /// <value>
        /// The sensor controller.
        /// </value>
        public ISensorController SensorController => _sensorController;

        /// <summary>
        /// Gets the pins.
        /// </summary>
        /// <value>
        /// The pins.
        /// </value>
        public IBulkObservableCollection<DiscreetIOPinViewModel> Pins => _pinViewModels;

        /// <summary>
        /// Gets the check visibility command.
        /// </summary>
        /// <value>
        /// The check visibility command.
        /// </value>
        public DelegateCommand CheckVisibilityCommand
        {
            get
            {
                // The command is created once and cached; the parameter is expected to be the
                // element whose visibility is tested, and anything else counts as not visible.
                return _CheckVisibilityCommand ?? (_CheckVisibilityCommand = new DelegateCommand((a) =>
                {
                    var e = a as UIElement;
                    UIElementVisible = e != null && e.IsVisible;
                }));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the UI Element is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [user interface element visible]; otherwise, <c>false</c>.
        /// </value>
        public bool UIElementVisible
        {
            get { return _UIElementVisible; }
            set
            {
                Set(() => UIElementVisible, ref _UIElementVisible, value);                
            }
        }

        /// <summary>
        /// Gets or sets whether the minimum hold ready time gets enabled.
        /// </summary>
        /// <value>
        /// True if minimum hold ready time shall get enabled.
        /// </value>
        public bool EnableMinHoldReadyTime
        {
            get { return _enableMinHoldReadyTime; }
            set
            {
                // The equality check keeps an unchanged value from being pushed to the sensor
                // again.
                if(value != _enableMinHoldReadyTime)
                {
                    Set(() => EnableMinHoldReadyTime, ref _enableMinHoldReadyTime, value);
                    // The enabled flag is always sent at once; HoldChanges only delays the time
                    // value.
                    SendMinimumHoldReadyTimeEnabled();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum hold ready time.
        /// </summary>
        /// <value>
        /// The minimum hold ready time which defines the minimum time the system require to be ready again after a part was taken.
        /// </value>
        public uint MinimumHoldReadyTime
        {
            get { return _minHoldReadyTime; }
            set
            {
                // Out-of-range values are ignored silently, with no notification, so a bound
                // control keeps its own text until it is refreshed.
                if (value != _minHoldReadyTime && IsMinimumHoldReadyTimeValid(value))
                {
                    Set(() => MinimumHoldReadyTime, ref _minHoldReadyTime, value);
                    SendMinHoldReadyTime();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum hold ready time minimum limit.
        /// </summary>
        public uint MinimumHoldReadyTimeMinLimit { get; set; }

        /// <summary>
        /// Gets or sets the minimum hold ready time maximum limit.
        /// </summary>
        public uint MinimumHoldReadyTimeMaxLimit { get; set; }

        /// <summary>
        /// Gets the minimum hold ready time spin command.
        /// </summary>
        public DelegateCommand<SpinEventArgs> MinHoldReadyTimeSpinCommand
        {
            get
            {
                // A new command is built on every get, so each binding read gets its own instance.
                return new DelegateCommand<SpinEventArgs>(param =>
                {
                    // MinimumHoldReadyTime is a uint, so decreasing from 0 wraps to uint.MaxValue;
                    // the range check then rejects it unless the max limit is that high. Only
                    // values inside the sensor limits reach the setter.
                    var newMinimumHoldReadyValue = param.Direction == SpinDirection.Increase ? MinimumHoldReadyTime + 1 : MinimumHoldReadyTime - 1;
                    if(IsMinimumHoldReadyTimeValid(newMinimumHoldReadyValue))
                        MinimumHoldReadyTime = newMinimumHoldReadyValue;
                });
            }
        }

        /// <summary>
        /// Gets the minimum hold ready time lost focus command.
        /// </summary>
        public DelegateCommand MinHoldReadyTimeLostFocusCommand
        {
            get
            {
                return new DelegateCommand(param =>
                {
                    // The parameter is expected to be RoutedEventArgs; any other argument makes
                    // this cast yield null and the Source access throws.
                    var textBox = (param as System.Windows.RoutedEventArgs).Source as NumericTextBox;
                    if (textBox != null)
                    {
                        uint minHoldReadyTime;
                        if (uint.TryParse(textBox.Text, out minHoldReadyTime))
                            MinimumHoldReadyTime = minHoldReadyTime;
                        else
                        {
                            // Text that does not parse as a uint (empty, negative or too large) is
                            // replaced with the last accepted value so the box and the property
                            // agree again.
                            textBox.Text = System.Convert.ToString(MinimumHoldReadyTime);
                            NotifyPropertyChanged(nameof(MinimumHoldReadyTime));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Determines whether the specified minimum hold ready time value is valid.
        /// </summary>
        /// <param name="value">The minimum hold ready time value.</param>
        /// <returns>True if minimum hold ready time is valid.</returns>
        private bool IsMinimumHoldReadyTimeValid(uint value)
        {
            // Both limits are inclusive; for example, with limits 20 and 100, both 20 and 100 are
            // valid, while 19 and 101 are not.
            if (value < MinimumHoldReadyTimeMinLimit || value > MinimumHoldReadyTimeMaxLimit)
                return false;
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether [does sensor support minimum hold ready time].
        /// </summary>
        public bool DoesSensorSupportMinHoldReadyTime
        {
            get
            {
                // A null controller counts as no support, so the constructor skips the feature
                // instead of reading from it.
                if (_sensorController == null)
                    return false;
                return _sensorController.SupportsMinHoldReadyTime;
            }
        }

        /// <summary>
        /// Pushes if the minimum hold ready time shall be enabled to controller.
        /// </summary>
        private void SendMinimumHoldReadyTimeEnabled()
        {
            // The pending value is set before the push, because PushValueToServer sends the
            // pending value.
            _sensorController.MinimumHoldReadyTimeEnabled.PendingValue = EnableMinHoldReadyTime;
            _sensorController.MinimumHoldReadyTimeEnabled.PushValueToServer();
        }

        private void SendMinHoldReadyTime()
        {            
            // While HoldChanges is set, only the latest value is kept; the push on release reads
            // MinimumHoldReadyTime at that moment, so intermediate edits are never sent.
            if (HoldChanges)
                _HoldChangesPending = true;
            else
                PushMinHoldReadyTimeValueToServer();
        }

        private void PushMinHoldReadyTimeValueToServer()
        {
            _sensorController.MinimumHoldReadyTime.PendingValue = MinimumHoldReadyTime;
            _sensorController.MinimumHoldReadyTime.PushValueToServer();
        }

        bool _HoldChangesPending;
        bool _HoldChanges;
        /// <summary>
        /// Sets/Gets a value indicating whether to push the changes towards the controller yet.
        /// </summary>
        public bool HoldChanges
        {
            get { return _HoldChanges; }
            set
            {
                // The push runs only when HoldChanges actually changes to false and a value was
                // held back. Turning it on again, or setting the same value twice, sends nothing.
                if (Set(() => HoldChanges, ref _HoldChanges, value) && _HoldChangesPending && !value)
                {
                    PushMinHoldReadyTimeValueToServer();
                    _HoldChangesPending = false;
                }
            }
        }
    }
}
