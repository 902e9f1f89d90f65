/*
 * Turns a sensor's inspection data into bindable properties for a results screen: pass, fail and
 * missed-trigger counts, a pass/idle status flag, the frame number, the lock state and the
 * auto-exposure state. The constructor picks the source for the counts. If a sensor controller
 * exists, the live device status is used; otherwise the inspection's history totals are used. It
 * then subscribes to change events and seeds the counts. Each handler re-reads the changed value
 * and assigns a property, which raises a change notification. Dispose makes the same controller
 * test to choose which handlers to remove, and ResetCommand broadcasts a reset and asks the
 * session service to clear results.
 */
using System.ComponentModel;
using BelveTor.Common;
using BelveTor.Model;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SensorScreen.ViewModel
{
    /// <summary>
    /// Pairs a tool-name value with a Test; both properties go through the base Set, so replacing
    /// either raises a change notification.
    /// </summary>
    public class ToolTestResult : ViewModelBase
    {
        StringValue _toolNameValue;
        Test _test;

        public ToolTestResult(StringValue dataValue, Test test)
        {
            ToolNameValue = dataValue;
            Test = test;
        }

        public StringValue ToolNameValue
        {
            get { return _toolNameValue; }
            set { Set(() => ToolNameValue, ref _toolNameValue, value); }
        }
        public Test Test
        {
            get { return _test; }
            set { Set(() => Test, ref _test, value); }
        }
    }


    public class InspectionResultsViewModel : ViewModelBase
    {
        private int _passed;
        private int _failed;
        private int _missed;
        private bool _status;

        private bool _isLocked;
        private bool _inspectionPassed;
        private string _inspectionName;
        private string _frameNumber;
        private SensorContext _sensorContext;
        private Sensor _sensor;
        private bool _isAutoExposing;

        public InspectionResultsViewModel(SensorContext sensorContext)
        {
            _sensorContext = sensorContext;

            // The sensor is captured once. If it is null, nothing is subscribed, the counts stay 0
            // and IsUnInitialized reports true.
            _sensor = _sensorContext.InspectionNotifier.Sensor;
            if (_sensor != null)
            {
                _sensor.Inspection.InspectionStatusValue.PropertyChanged += InspectionStatusValue_PropertyChanged;
                _sensor.Inspection.FrameNumberValue.PropertyChanged += FrameNumberValue_PropertyChanged;
                // The lock state and name are copied once here. No handler below updates them
                // later. IsAutoExposing, Status and FrameNumber are not seeded, so they keep their
                // defaults until their first change event.
                IsLocked = _sensor.Inspection.IsLocked;
                InspectionName = _sensor.Inspection.InspectionName;
                _sensor.Inspection.PropertyChanged += Inspection_PropertyChanged;

                // The presence of a controller decides which of the two count sources feeds
                // Passed, Failed and Missed. Dispose repeats this test to decide which handlers to
                // detach.
                if (_sensorContext.SensorController != null)
                {
                    _sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged += RawDeviceStatus_PropertyChanged;
                    // The backing fields are written directly, bypassing the setters, so no
                    // notification is raised for these starting counts.
                    _passed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalPassed;
                    _failed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalFailed;
                    _missed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalMissedTriggers;
                }
                else
                {
                    _sensorContext.InspectionNotifier.Sensor.Inspection.HistoryTotalPassedValue.PropertyChanged += InspectionResultsPassedValue_PropertyChanged;
                    _sensorContext.InspectionNotifier.Sensor.Inspection.HistoryTotalFailedValue.PropertyChanged += InspectionResultsFailedValue_PropertyChanged;
                    _sensorContext.InspectionNotifier.Sensor.Inspection.HistoryTotalMissedTriggersValue.PropertyChanged += InspectionResultsMissedValue_PropertyChanged;
                    _passed = _sensorContext.InspectionNotifier.Sensor.Inspection.HistoryTotalPassedValue.ActualValue;
                    _failed = _sensorContext.InspectionNotifier.Sensor.Inspection.HistoryTotalFailedValue.ActualValue;
                    _missed = _sensorContext.InspectionNotifier.Sensor.Inspection.HistoryTotalMissedTriggersValue.ActualValue;
                }
            }
            // Tells bindings to re-read the computed IsUnInitialized now that the sensor has been
            // resolved.
            NotifyPropertyChanged("IsUnInitialized");
        }

        /// <summary>
        /// Reacts only to ActualValue changes and reads the total from _sensor rather than from
        /// sender. The two handlers below follow the same pattern for failed and missed totals.
        /// </summary>
        private void InspectionResultsPassedValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                if (_sensor != null)
                {
                    Passed = _sensor.Inspection.HistoryTotalPassedValue.ActualValue;
                }
            }
        }
        private void InspectionResultsFailedValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                if (_sensor != null)
                {
                    Failed = _sensor.Inspection.HistoryTotalFailedValue.ActualValue;
                }
            }
        }
        private void InspectionResultsMissedValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                if (_sensor != null)
                {
                    Missed = _sensor.Inspection.HistoryTotalMissedTriggersValue.ActualValue;
                }
            }
        }
        /// <summary>
        /// Dispatches on the property name, so each of the three totals updates only its own
        /// counter and any other name is ignored. Each total is cast to int before assignment.
        /// </summary>
        private void RawDeviceStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TotalPassed")
            {
                Passed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalPassed;
            }
            else if (e.PropertyName == "TotalFailed")
            {
                Failed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalFailed;
            }
            else if (e.PropertyName == "TotalMissedTriggers")
            {
                Missed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalMissedTriggers;
            }
        }

        /// <summary>
        /// Status becomes true only when the status TextID is exactly "Pass" or "Idle"; any other
        /// text, for example "Fail", gives false.
        /// </summary>
        private void InspectionStatusValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                if (_sensor != null)
                {
                    var result = _sensor.Inspection.InspectionStatusValue.ActualValue.TextID;
                    if (result == "Pass" || result == "Idle")
                    {
                        Status = true;
                    }
                    else
                    {
                        Status = false;
                    }
                }
            }
            else
            {
                // IsUnInitialized has no setter and depends on DataValueState, so a state change
                // must raise its notification by hand.
                if (e.PropertyName == "DataValueState")
                    NotifyPropertyChanged("IsUnInitialized");
            }
        }

        private void FrameNumberValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualValue")
            {
                if (_sensor != null)
                {
                    // Prefixes the raw frame value with '#'; an ActualValue of 42 yields "#42".
                    FrameNumber = string.Format("#{0}", _sensor.Inspection.FrameNumberValue.ActualValue);
                }
            }
        }

        /// <summary>
        /// Only the IsAutoExposing property of the inspection is tracked; other inspection property
        /// changes are ignored.
        /// </summary>
        private void Inspection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsAutoExposing")
            {
                if (_sensor != null)
                {
                    IsAutoExposing = _sensor.Inspection.IsAutoExposing;
                }
            }
        }


        /// <summary>
        /// Computed on each read: true when there is no sensor, or while the inspection status
        /// value is still in its Default data state.
        /// </summary>
        public bool IsUnInitialized
        {
            get
            {
                return _sensor == null || _sensor.Inspection.InspectionStatusValue.DataValueState == DataValueState.Default;
            }
        }

        /// <summary>
        /// Replacing the context does not move any subscriptions. The handlers, Dispose and
        /// ResetCommand read _sensorContext at the time they run, so they use the new context.
        /// </summary>
        public SensorContext SensorContext
        {
            get { return _sensorContext; }
            set
            {
                if (_sensorContext != value)
                {
                    _sensorContext = value;
                    NotifyPropertyChanged("SensorContext");
                }
            }
        }

        /// <summary>
        /// Nothing in this class assigns this property; it only changes through its public setter.
        /// </summary>
        public bool InspectionPassed
        {
            get { return _inspectionPassed; }
            set
            {
                if (_inspectionPassed != value)
                {
                    _inspectionPassed = value;
                    NotifyPropertyChanged("InspectionPassed");
                }
            }
        }

        public string InspectionName
        {
            get { return _inspectionName; }
            set
            {
                if (_inspectionName != value)
                {
                    _inspectionName = value;
                    NotifyPropertyChanged("InspectionName");
                }
            }
        }

        public string FrameNumber
        {
            get { return _frameNumber; }
            set
            {
                if (_frameNumber != value)
                {
                    _frameNumber = value;
                    NotifyPropertyChanged("FrameNumber");
                }
            }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        /// <summary>
        /// Passed, Failed and Missed are written by the count handlers above, using whichever
        /// source the constructor chose.
        /// </summary>
        public int Passed
        {
            get { return _passed; }
            set { Set(() => Passed, ref _passed, value); }
        }

        public int Failed
        {
            get { return _failed; }
            set { Set(() => Failed, ref _failed, value); }
        }


        public int Missed
        {
            get { return _missed; }
            set { Set(() => Missed, ref _missed, value); }
        }

        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Returning early on an equal value keeps repeated status events from raising
                // redundant notifications.
                if (value == _status) return;
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public bool IsAutoExposing
        {
            get
            {
                return _isAutoExposing;
            }
            set
            {
                if (_isAutoExposing != value)
                {
                    _isAutoExposing = value;
                    NotifyPropertyChanged("IsAutoExposing");
                }
            }
        }

        /// <summary>
        /// Detaching is guarded on the sensor and its StatusValue. The counter handlers removed
        /// depend on whether a controller exists at this moment. base.Dispose runs in every case.
        /// </summary>
        public override void Dispose()
        {
            if (_sensor != null && _sensor.Inspection.StatusValue != null)
            {
                _sensor.Inspection.InspectionStatusValue.PropertyChanged -= InspectionStatusValue_PropertyChanged;
                _sensor.Inspection.FrameNumberValue.PropertyChanged -= FrameNumberValue_PropertyChanged;
                _sensor.Inspection.PropertyChanged -= Inspection_PropertyChanged;

                if (_sensorContext.SensorController != null)
                {
                    _sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged -= RawDeviceStatus_PropertyChanged;
                }
                else
                {
                    _sensor.Inspection.HistoryTotalPassedValue.PropertyChanged -= InspectionResultsPassedValue_PropertyChanged;
                    _sensor.Inspection.HistoryTotalFailedValue.PropertyChanged -= InspectionResultsFailedValue_PropertyChanged;
                    _sensor.Inspection.HistoryTotalMissedTriggersValue.PropertyChanged -= InspectionResultsMissedValue_PropertyChanged;
                }
            }
            base.Dispose();
        }

        public DelegateCommand ResetCommand
        {
            // Each read of the property builds a new command, and the command parameter is
            // ignored. Running it publishes InspectionResetEvent with a null payload first, then
            // calls the session service's reset. The displayed counts change only when their
            // sources later raise change events.
            get { return new DelegateCommand((param) => { _sensorContext.EventAggregator.GetEvent<Events.InspectionResetEvent>().Publish(null); ApplicationService.Instance.VESensorSessionService.ResetInspectionResults(); }); }
        }

        /// <summary>
        /// The finalizer only records its name in DisposedObjectsTest; it does not detach any
        /// handlers.
        /// </summary>
        ~InspectionResultsViewModel()
        {
            DisposedObjectsTest.Add("~InspectionResultsViewModel");
        }
    }
}
