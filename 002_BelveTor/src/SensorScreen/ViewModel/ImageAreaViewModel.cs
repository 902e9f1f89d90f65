using log4net;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using BelveTor.Common;
using BelveTor.Converters;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.Model;
using BelveTor.Services;
using BelveTor.ViewModel;

using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Properties;

namespace BelveTor.SensorScreen.ViewModel
{
    /// <summary>
    /// The view model representing the image area of the application.
    /// This class has all the data to show the image with annotations, ROI overlays, status indicator, etc.
    /// It also tracks the status of the sensor, and maintains a count of parts passed, failed, and missed.
    /// </summary>
    public class ImageAreaViewModel : TransientLifetimeViewModel
    {
        #region Constants

        /// <summary>
        /// The amount of time to wait after a local change comes in to the camera before
        /// showing the waiting for trigger status indicator.
        /// </summary>
        public static readonly double
            UNTRIGGERED_CHANGES_PENDING_MSEC = 1000.0;

        /// <summary>
        /// The amount of time to hold the live inspection running status indicator on the
        /// display after the last inspection was triggered. Note that as new inspections are
        /// generated, the counter for how long the current one has been running is reset so
        /// that the indicator remains for this length of time after the most recent inspection
        /// was triggered.
        /// </summary>
        public static readonly double
            LIVE_INSPECTION_RUNNING_MSEC = 3000.0;

        /// <summary>
        /// The maximum opacity of matched shape annotations on the monikers.
        /// 
        /// It's 0.65, NOT 0.65 * 255. See: http://msdn.microsoft.com/en-us/library/system.windows.media.color.a.aspx
        /// </summary>
        public static readonly double
            MONIKER_MAX_MATCH_ANNOTATION_OPACITY = 0.65;

        #endregion // Constants

        #region Enums

        /// <summary>
        /// Identifies the status indicators that can be displayed on the ImageArea.
        /// </summary>
        public enum StatusAreaIndicatorType
        {
            /// <summary>
            /// No status indicator is currently active.
            /// </summary>
            NONE = 0,

            /// <summary>
            /// The currently running inspection (which could be the master inspection,
            /// an alternate inspection, unsaved inspection, etc.) has changed, and the sensor
            /// is waiting for a trigger (hardware or live) before running another inspection to
            /// display the results of the new configuration.
            /// </summary>
            WAITING_FOR_TRIGGER_INSPECTION_CHANGED = 1,

            /// <summary>
            /// The inspection is the same as was last run, but local changes have been made to the camera
            /// parameters, the current tool, or the current tool's parameters. The sensor is waiting for a
            /// trigger (hardware or live) before running another inspection to display the results of the
            /// new configuration.
            /// </summary>
            WAITING_FOR_TRIGGER_PARAMETER_CHANGED = 2,

            /// <summary>
            /// This indicator will be shown if a live inspection is being held in the queue waiting for the
            /// inspection to finish processing.
            /// </summary>
            WAITING_FOR_RESULTS = 3,

            /// <summary>
            /// This indicator will be shown when the camera is in remote teach mode, and the remote teach button
            /// has been latched by the remote teach source (Input 1, serial port based teach, SR610 button, etc)
            /// to request an inspection.
            /// </summary>
            REMOTE_TEACH_LATCHED = 4,

            /// <summary>
            /// This indicator will be shown when the system is applying the staged changes from the recipe
            /// manager or from a loaded job to the camera.
            /// </summary>
            APPLYING_CHANGES = 5,

            /// <summary>
            /// This indicator will be shown when the system is training pattern.
            /// </summary>
            TRAINING_PATTERN = 6,

            /// <summary>
            /// This indicator will be shown when the system is pending activate inspection.
            /// </summary>
            ACTIVATE_INSPECTION_PENDING = 7
        }

        #endregion // Enums

        #region Constructor

        /// <summary>
        /// Creates a new instance of ImageAreaViewModel
        /// </summary>
        /// <param name="sensorContext">the SensorContext the View is on</param>
        public ImageAreaViewModel( SensorContext sensorContext )
        {
            _sensorContext = sensorContext;
            Status = false;

            // Both timers are one-shot, and they start disabled. They are armed only by
            // UpdateStatusAreaIndicator.
            _untriggeredChangesPendingTimer.Enabled = false;
            _untriggeredChangesPendingTimer.AutoReset = false;
            _untriggeredChangesPendingTimer.Interval = UNTRIGGERED_CHANGES_PENDING_MSEC;
            _untriggeredChangesPendingTimer.Elapsed +=
                new ElapsedEventHandler (
                    OnUntriggeredChangesPendingTimerElapsed );

            _liveInspectionRunningTimer.Enabled = false;
            _liveInspectionRunningTimer.AutoReset = false;
            _liveInspectionRunningTimer.Interval = LIVE_INSPECTION_RUNNING_MSEC;
            _liveInspectionRunningTimer.Elapsed +=
                new ElapsedEventHandler (
                    OnLiveInspectionRunningTimerElapsed );

            // Load the ROI moniker settings
            LoadUserSettings();

            // Init the savecommand for the ROI moniker settings changes
            _MonikerSettingsSliderChangeCompletedCommand = new DelegateCommand<string>( args =>
            {
                SaveROIMonikerUserSettings();
            });

            // Attach a handler in case user settings are changed. Normally not changed, but
            // can be changed in the test harness.
            Settings.Default.PropertyChanged +=
                new System.ComponentModel.PropertyChangedEventHandler ( OnUserSettingsPropertyChanged );

            // The canvas is created in the constructor, so VectorAnnotationCanvas is never null
            // after construction, even before any ROIs are loaded.
            CreateVectorAnnotationCanvas();
        }

        public void CreateVectorAnnotationCanvas()
        {
            // Keep creation of the annotation canvas in its own method. It needs to be
            //  created immediately at startup even though the rest of the ROI processing
            //  may be delayed.

            if( _vectorAnnotationCanvas == null )
            {
                _vectorAnnotationCanvas = new Canvas();
                _vectorAnnotationCanvas.Margin = new Thickness( 0, 0, 0, 0 );
                _vectorAnnotationCanvas.HorizontalAlignment = HorizontalAlignment.Left;
                _vectorAnnotationCanvas.VerticalAlignment = VerticalAlignment.Top;
                // A nonzero placeholder size of 10 by 10, matching the default display image
                // dimensions.
                _vectorAnnotationCanvas.Width = 10;
                _vectorAnnotationCanvas.Height = 10;
                NotifyPropertyChanged( "VectorAnnotationCanvas" );
            }
        }

        #endregion // Constructor

        #region Event Handling Member
        /// <summary>
        /// Clear both timers for status after status has been changed
        /// </summary>
        private void AbortStatusIndicatorTimers()
        {
            if( _untriggeredChangesPendingTimer.Enabled )
                _untriggeredChangesPendingTimer.Enabled = false;

            if( _liveInspectionRunningTimer.Enabled )
                _liveInspectionRunningTimer.Enabled = false;
        }

        /// <summary>
        /// The status area indicator is normally hidden, but when certain actions
        /// occur with the camera that will need an inspection to occur (such as local
        /// changes being made or when live inspections are triggered but haven't been
        /// processed yet), it becomes visible to guide the person using the camera as
        /// to what to do next.
        /// </summary>
        private void UpdateStatusAreaIndicator( bool newInspectionStarted = false )
        {
            // The branches are checked in priority order: activate pending, training, applying
            // changes, remote teach, live inspection, inspection changed, parameters changed, then
            // none. A higher flag that is set hides every lower one. If a higher flag's indicator
            // is already showing, the method returns without touching the timers.
            if( _activateInspectionPending )
            {
                if( _statusAreaIndicator != StatusAreaIndicatorType.ACTIVATE_INSPECTION_PENDING )
                {
                    // Each immediate indicator stops both delay timers. Otherwise a pending timer
                    // could fire later and overwrite this indicator with a waiting-for-trigger or
                    // waiting-for-results state.
                    AbortStatusIndicatorTimers();
                    StatusAreaIndicator = StatusAreaIndicatorType.ACTIVATE_INSPECTION_PENDING;
                    StatusAreaIndicatorActive = true;
                    return;
                }
            }
            else if( _trainingPattern )
            {
                if( _statusAreaIndicator != StatusAreaIndicatorType.TRAINING_PATTERN )
                {
                    AbortStatusIndicatorTimers();
                    StatusAreaIndicator = StatusAreaIndicatorType.TRAINING_PATTERN;
                    StatusAreaIndicatorActive = true;
                    return;
                }
            }
            else if ( _applyingChanges )
            {
                if ( _statusAreaIndicator != StatusAreaIndicatorType.APPLYING_CHANGES )
                {
                    AbortStatusIndicatorTimers();
                    StatusAreaIndicator = StatusAreaIndicatorType.APPLYING_CHANGES;
                    StatusAreaIndicatorActive = true;
                    return;
                }
            }
            else if( _remoteTeachLatched )
            {
                if( _statusAreaIndicator != StatusAreaIndicatorType.REMOTE_TEACH_LATCHED )
                {
                    AbortStatusIndicatorTimers();

                    StatusAreaIndicator = StatusAreaIndicatorType.REMOTE_TEACH_LATCHED;
                    StatusAreaIndicatorActive = true;
                    return;
                }
            }
            else if( LiveInspectionRunning )
            {
                // Only a new start restarts the 3000 ms hold. Finish updates while inspections are
                // still outstanding leave the current indicator and timer untouched, so the hold
                // runs from the most recent start.
                if( newInspectionStarted )
                {
                    AbortStatusIndicatorTimers();

                    if (_untriggeredInspectionPending)
                    {
                        StatusAreaIndicator = StatusAreaIndicatorType.WAITING_FOR_TRIGGER_INSPECTION_CHANGED;
                        StatusAreaIndicatorActive = true;
                    }
                    else
                    if (_untriggeredChangesPending)
                    {
                        StatusAreaIndicator = StatusAreaIndicatorType.WAITING_FOR_TRIGGER_PARAMETER_CHANGED;
                        StatusAreaIndicatorActive = true;
                    }
                    else
                    {
                        StatusAreaIndicator = StatusAreaIndicatorType.NONE;
                        StatusAreaIndicatorActive = false;
                    }

                    // When the hold elapses and started is still greater than finished, the
                    // indicator switches to WAITING_FOR_RESULTS. For example, with started = 5 and
                    // finished = 4 after 3000 ms, that indicator appears.
                    _liveInspectionRunningTimer.Enabled = true;
                    return;
                }
                // else: No change to the status.
            }
            else if ( _untriggeredInspectionPending )
            {
                // The indicator is not set directly here. Instead the 1000 ms timer is started,
                // and the timer's handler picks the indicator. Changes that clear within one
                // second therefore never show, and an already running timer is not restarted, so
                // quick repeated changes do not postpone it.
                if( _statusAreaIndicator != StatusAreaIndicatorType.WAITING_FOR_TRIGGER_INSPECTION_CHANGED )
                {
                    // If timer running, do not restart it.
                    if( !_untriggeredChangesPendingTimer.Enabled )
                    {
                        _untriggeredChangesPendingTimer.Enabled = true;
                    }
                    // else: Timer already running; do not restart it.
                    return;
                }
                // else: No change to the status.
            }
            else if( _untriggeredChangesPending )
            {
                if( _statusAreaIndicator != StatusAreaIndicatorType.WAITING_FOR_TRIGGER_PARAMETER_CHANGED )
                {
                    // If timer running, do not restart it.
                    if( !_untriggeredChangesPendingTimer.Enabled )
                    {
                        _untriggeredChangesPendingTimer.Enabled = true;
                    }
                    // else: Timer already running; do not restart it.
                    return;
                }
                // else: No change to the status.
            }
            else
            {
                // No flag is set, so both timers are stopped and the indicator is hidden. This
                // also cancels a pending delayed indicator whose cause cleared before the timer
                // fired.
                AbortStatusIndicatorTimers();

                StatusAreaIndicatorActive = false;
                StatusAreaIndicator = StatusAreaIndicatorType.NONE;
                return;
            }
        }

        /// <summary>
        /// Don't show a status indicator that local changes are pending until some amount
        /// of time has passed. This will reduce unnecessary flickering of the status 
        /// indicator for changes that occur very quickly.
        /// </summary>
        private void OnUntriggeredChangesPendingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // AutoReset is false, so this is a one-shot timer. It is also cleared explicitly so
            // that the Enabled checks in UpdateStatusAreaIndicator see it as idle. This handler
            // runs on a thread-pool thread, not the UI thread.
            _untriggeredChangesPendingTimer.Enabled = false;

            // The flags are read again at fire time, so a pending state that was cleared during
            // the delay shows nothing. Inspection-changed takes precedence over parameter-changed,
            // matching UpdateStatusAreaIndicator.
            if (_untriggeredInspectionPending)
            {
                AbortStatusIndicatorTimers();

                StatusAreaIndicator = StatusAreaIndicatorType.WAITING_FOR_TRIGGER_INSPECTION_CHANGED;
                StatusAreaIndicatorActive = true;
                return;
            }
            else
            if (_untriggeredChangesPending)
            {
                AbortStatusIndicatorTimers();

                StatusAreaIndicator = StatusAreaIndicatorType.WAITING_FOR_TRIGGER_PARAMETER_CHANGED;
                StatusAreaIndicatorActive = true;
                return;
            }
            // else: Must have been aborted.
        }

        /// <summary>
        /// Keep inspections "running" for some amount of time to prevent
        /// the new inspection started indicator from flickering on and off for inspections
        /// that run past the amount of time it takes for the microprocessor to send
        /// the notification that the next inspection has started.
        /// </summary>
        private void OnLiveInspectionRunningTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _liveInspectionRunningTimer.Enabled = false;

            // Check for inspections that have not finished yet.
            if( _liveInspectionsStarted > _liveInspectionsFinished )
            {
                AbortStatusIndicatorTimers();

                StatusAreaIndicator = StatusAreaIndicatorType.WAITING_FOR_RESULTS;
                StatusAreaIndicatorActive = true;
            }
        }
        #endregion // Event Handling Members

        #region Immediate Data Consumers (Passed to the controls at construction)

        /// <summary>
        /// Gets and sets the values used to read ROI coordinates.  Setting this 
        /// property also initializes the image area with the tool based model models.
        /// </summary>
        public ObservableCollection<ToolViewModel> ToolsVMCollection
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // Clears the previous collection's state first, including unsubscribing from the
                // sensor's status and counter events. Any caller that assigns this property must
                // call InitializeInspectionStatusCapture again afterwards, or the pass, fail and
                // missed counters stop updating.
                Dispose();

                _toolsVMCollection = value;

                foreach (ToolViewModel toolViewModel in _toolsVMCollection)
                {
                    // Add all ROIs to the graphics for this inspection.
                    if (toolViewModel.ToolROIs != null)
                    {
                        _inspectionROIs.AddLayer(toolViewModel.ToolROIs);
                    }
                    toolViewModel.ZoomEntry = _zoomEntry;
                    toolViewModel.GlobalVisibility = _globalVisibility;
                }

                // Built from every tool's regions of interest after the loop, so the flat list
                // matches the collection that was just assigned. AppendTool keeps it in step
                // afterwards.
                _allROIs = new ObservableCollection<ROIViewModel>(
                    _toolsVMCollection.SelectMany(roi => roi.RegionsOfInterest).ToList());

                // must initialize scale factor for initial nonzero moniker heights
                _allROIs.ToList().ForEach(roi => roi.ScaleFactor = _zoomEntry.ScaleFactor);
            }
        }

        /// <summary>
        /// Adds another tool to the list of tools and R.O.Is being managed by this view model.
        /// </summary>
        /// <param name="newToolVM">The tool to append.</param>
        public void AppendTool(ToolViewModel newToolVM)
        {
            if (newToolVM == null)
            {
                throw new ArgumentNullException("newToolVM");
            }

            // Add all ROIs to the graphics for this inspection.
            if (newToolVM.ToolROIs != null)
            {
                _inspectionROIs.AddLayer(newToolVM.ToolROIs);
            }

            // Make sure the new tool is set up the same as the other tools.
            newToolVM.ZoomEntry = _zoomEntry;
            newToolVM.GlobalVisibility = _globalVisibility;

            // Make note of all of its R.O.Is
            foreach( ROIViewModel roi in newToolVM.RegionsOfInterest )
            {
                // Added to the flat list before the tool itself is appended, so the ROIs are
                // already registered by the time anything observing the tool collection sees the
                // new tool. ToolsVMCollection must be set before this method is called, because
                // _allROIs and _toolsVMCollection are null until then.
                _allROIs.Add( roi );
                roi.ScaleFactor = _zoomEntry.ScaleFactor;
            }

            _toolsVMCollection.Add( newToolVM );
        }

        // Required initialization for both inspection status capture and the wide 
        // straightness R.O.I. (for either the wide straightness R.O.I., or dependent 
        // wide straightness R.O.Is).
        public void InitializeInspectionStatusCapture()
        {
            // Without a sensor controller nothing is subscribed, and the counters keep their
            // previous values.
            if (_sensorContext.SensorController != null)
            {
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;

                // On inspection complete the part status (pass or fail) is changed if not 
                // already changed by a preceding part register set to register pass or 
                // register fail.
                sensor.Inspection.InspectionStatusValue.PropertyChanged
                    -= InspectionStatusValue_PropertyChanged; // Avoid subscribing twice.
                
                sensor.Inspection.InspectionStatusValue.PropertyChanged
                    += InspectionStatusValue_PropertyChanged;

                // Calculates the overall pass and failure count via part register sets.
                _sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged
                    -= RawDeviceStatus_PropertyChanged; // Avoid subscribing twice.

                _sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged
                    += RawDeviceStatus_PropertyChanged;

                // The counters are seeded from the device's current totals. After that, only
                // RawDeviceStatus change notifications update them. Each cast to int is unchecked
                // by default, so a total above int.MaxValue would wrap to a negative number.
                _passed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalPassed;
                _failed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalFailed;
                _missed = (int)_sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.TotalMissedTriggers;

                // Emulator-specific:
                if (_sensorContext.SensorController.IsEmulator)
                {
                    // For the camera emulator, get calibration settings from the CAMERA EMULATOR SETTINGS, 
                    //  not the TransformSettingsForResults, which changes before emulator-constructed 
                    //  inspections return.

                    CalibrationSettings
                        = (ApplicationService.Instance.SensorSessionService as VESessionService)?.CalibrationSettings;
                }
                else
                {
                    CalibrationSettings
                        = sensor.Inspection.TransforSettingsForResults;
                }
            }
        }

        private void InspectionStatusValue_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if (e.PropertyName == "ActualValue")
            {
                // This status indicator has to be bound to the data value.
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
                if (sensor != null)
                {
                    string statusText = sensor.Inspection.InspectionStatusValue.ActualValue.TextID;
                    // Only "Pass" and "Idle" count as passing. Any other status text, including an
                    // unknown value, shows as failed.
                    if (statusText == "Pass" || statusText == "Idle")
                    {
                        // Pass.
                        Status = true;
                    }
                    else
                    {
                        // Fail.
                        Status = false;
                    }
                }
            }
            else if (e.PropertyName == "DataValueState")
            {
                NotifyPropertyChanged("IsUnInitialized");
            }
        }

        private void RawDeviceStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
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
            else if (e.PropertyName == "ActiveInspectionSlotNumber")
            {
                // A change of active slot refreshes the name shown in the status area.
                InspectionName = ((IInspectionNotifier)_sensorContext.SensorController).Sensor.Inspection.InspectionName;
            }
        }
        #endregion // Immediate Data Consumers (Passed to the controls at construction)

        #region Roi moniker settings

        /// <summary>
        /// Load ROI moniker user settings from the settings file
        /// </summary>
        private void OnUserSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            LoadUserSettings();
        }

        /// <summary>
        /// Load ROI moniker user settings from the settings file
        /// </summary>
        private void LoadUserSettings()
        {
            // Settings are stored as culture-formatted strings. They are parsed with the same
            // culture that SaveROIMonikerUserSettings uses to write them; parsing with a different
            // culture could misread decimal separators. An empty string falls back to the defaults
            // of 55, 1 and 1. Text that is present but not numeric throws a FormatException.
            var culture = Translations.Instance.DefaultLanguage.Culture;
            // confirm if settings are clear or not.
            MonikerHeight = Convert.ToDouble(Settings.Default.ImageROILabelHeight != string.Empty ? Settings.Default.ImageROILabelHeight : "55" /* 55 is default value if settings is null*/, culture);
            // The MonikerOpacity setter also sets the match annotation opacity. For example, an
            // opacity of 1 gives 0.65.
            MonikerOpacity = Convert.ToDouble(Settings.Default.ImageROILabelOpacity != string.Empty ? Settings.Default.ImageROILabelOpacity : "1" /* 1 is default value if settings is null*/, culture);
            // The GripperSize setter also updates ZoomLevels.UserAdjustedScaleFactor and pushes
            // the current zoom entry to every ROI and tool again.
            GripperSize = Convert.ToDouble(Settings.Default.GripperSize != string.Empty ? Settings.Default.GripperSize : "1" /* 1 is default value if settings is null*/, culture);
            NotifyROIMonikerUserSettingsChanged();
        }

        /// <summary>
        /// Notify all ROI moniker properties changed
        /// </summary>
        private void NotifyROIMonikerUserSettingsChanged()
        {
            NotifyPropertyChanged("MonikerHeight");
            NotifyPropertyChanged("MonikerOpacity");
            NotifyPropertyChanged("GripperSize");
            NotifyPropertyChanged("MonikerControlsVisibility");
        }

        /// <summary>
        /// Save ROI moniker user settings for these settings changed
        /// </summary>
        private void SaveROIMonikerUserSettings()
        {
            var culture = Translations.Instance.DefaultLanguage.Culture;
            var str = _monikerHeight.ToString(culture);
            // Each setting is assigned only if it changed, which avoids raising a settings
            // PropertyChanged event that would call LoadUserSettings again for values that are the
            // same.
            if (Settings.Default.ImageROILabelHeight != str)
                Settings.Default.ImageROILabelHeight = str;

            str = _monikerOpacity.ToString(culture);
            if (Settings.Default.ImageROILabelOpacity != str)
                Settings.Default.ImageROILabelOpacity = str;

            str = _gripperSize.ToString(culture);
            if (Settings.Default.GripperSize != str)
                Settings.Default.GripperSize = str;

            // Save runs every time, even when nothing changed.
            Settings.Default.Save();
        }
        #endregion // Roi moniker settings

        #region Global Properties (Set once at construction)

        /// <summary>
        /// Gets the instance of the sensor context
        /// </summary>
        public SensorContext SensorContext
        {
            get
            {
                return _sensorContext;
            }
        }

        /// <summary>
        /// Gets the application-wide event aggregator, from the SensorContext
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get
            {
                return _sensorContext.EventAggregator;
            }
        }
        #endregion // Global Properties (Set once at construction)

        #region Current Tool

        /// <summary>
        /// Gets and sets the current tool.
        /// </summary>
        public ToolViewModel Tool
        {
            get
            {
                return _toolVM;
            }
            set
            {
                // This is a reference comparison, so setting the same tool again does not notify
                // anything.
                if (value == _toolVM) return;

                _toolVM = value;
                NotifyPropertyChanged("Tool");

                // This handles the case of a new tool selection where there's a mixture of
                // tools with pixel annotations and tools that don't have pixel annotations.
                UpdatePixelAnnotationsVisibility();
            }
        }

        /// <summary>
        /// Gets and sets the currently selected R.O.I.
        /// </summary>
        public ROIViewModel SelectedROI
        {
            get
            {
                return _selectedROI;
            }
            set
            {
                if (value == _selectedROI) return;

                _selectedROI = value;

                if (_selectedROI != null)
                {
                    // Mark the tool selected.
                    _selectedROI.ToolVM.IsToolSelected = true;

                    // Move the just selected ROI to the end of the list so it gets adorned
                    // last and appears to be on top of the rest of the ROIs.
                    if (_allROIs.Count > 0)
                    {
                        // Moving the selected ROI to the end puts it last in draw order, so it is
                        // drawn on top. IndexOf returns -1 if the ROI is not in _allROIs; Move
                        // with -1 throws.
                        _allROIs.Move(_allROIs.IndexOf(_selectedROI), _allROIs.Count - 1);
                    }
                }

                NotifyPropertyChanged("SelectedROI");

                // This handles the case of a new tool selection where there's a mixture of
                // tools with pixel annotations and tools that don't have pixel annotations.
                UpdatePixelAnnotationsVisibility();
            }
        }
        #endregion // Current Tool

        #region Image Area ZoomLevels

        /// <summary>
        /// Gets and sets the ZoomEntry settings for the image area.
        /// </summary>
        public ZoomLevels.Entry ZoomEntry
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _zoomEntry = value;

                // Notify the ROIs of the new zoom scale factors.
                if (_allROIs != null)
                {
                    // ToList takes a snapshot of the collection before each ROI's scale factor is
                    // assigned.
                    _allROIs.ToList().ForEach(x => x.ScaleFactor = _zoomEntry.ScaleFactor);
                }

                // Notify all tools that the zoom level changed.
                if (_toolsVMCollection != null)
                {
                    foreach (ToolViewModel toolViewModel in _toolsVMCollection)
                    {
                        toolViewModel.ZoomEntry = value;
                    }
                }
            }
        }

        public double MaximumFOVWidth
        {
            get
            {
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
                // Falls back to 100 when there is no sensor. The setter ignores the value it is
                // given and only raises a change notification so bindings read the getter again.
                return sensor == null ? 100 : sensor.FOVMaximumWidth;
            }
            set
            {
                NotifyPropertyChanged("MaximumFOVWidth");
            }
        }

        public double MaximumFOVHeight
        {
            get
            {
                Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
                return sensor == null ? 100 : sensor.FOVMaximumHeight;
            }
            set
            {
                NotifyPropertyChanged("MaximumFOVHeight");
            }
        }

        public void SetFOVOffset(double fovOffsetX, double fovOffsetY)
        {
            if (fovOffsetX != _fovOffsetX || fovOffsetY != _fovOffsetY)
            {
                _fovOffsetX = fovOffsetX;
                _fovOffsetY = fovOffsetY;
                NotifyPropertyChanged("FOVOffset");
            }
        }

        public Thickness FOVOffset
        {
            get
            {
                // Left and Top carry the cropping offset; Right and Bottom are always zero.
                return new Thickness(_fovOffsetX, _fovOffsetY, 0, 0);
            }
        }

        public int CurrentZoomValue
        {
            get { return _currentZoomValue; }
            set
            {
                if (value != _currentZoomValue)
                {
                    _currentZoomValue = value;
                    NotifyPropertyChanged("CurrentZoomValue");
                }
            }

        }

        public void ResetZoomValueBaseOnFOV(int MaxFOVWidth, int MaxFOVHeight)
        {
            // The widths are checked from largest to smallest, so the first match wins. For
            // example, a width of 2000 gives zoom index 4 and a scale factor of 1.3. A width of
            // exactly 1000 falls through to index 13 and a factor of 0.6. This sets the static
            // ZoomLevels.ImagerResolutionScaleFactor, which is shared by every instance.
            // MaxFOVHeight is not used.
            if (MaxFOVWidth >= 2592)
            {
                CurrentZoomValue = 4;
                ZoomLevels.ImagerResolutionScaleFactor = 1.3; // Floating (camera 2000 - 5000) - Full
            }
            else if (MaxFOVWidth >= 1800)
            {
                CurrentZoomValue = 4;
                ZoomLevels.ImagerResolutionScaleFactor = 1.3; // Heavy Duty (camera 500 - 2000)
            }
            else if (MaxFOVWidth >= 1400 && MaxFOVWidth < 1800)
            {
                CurrentZoomValue = ZoomLevels.DefaultIndex;
                ZoomLevels.ImagerResolutionScaleFactor = 1; // (camera 1200 - 2000) - 4/3
            }
            else if (MaxFOVWidth > 1000 && MaxFOVWidth < 1400)
            {
                CurrentZoomValue = 8;
                ZoomLevels.ImagerResolutionScaleFactor = 0.8; // Large bin 2000 - 2592)
            }
            else
            {
                CurrentZoomValue = 13;
                ZoomLevels.ImagerResolutionScaleFactor = 0.6; // Small bin (1200 - 2000)
            }
        }
        #endregion // Image Area Zoom Levels

        #region Bindings to properties set initially & then set from within the view model

        /// <summary>
        /// Gets and sets the captured image to show on the image area.
        /// </summary>
        public ImageSource DisplayImageSource
        {
            get
            {
                return _displayImageSource;
            }
            set
            {
                if (value != _displayImageSource)
                {
                    _displayImageSource = value;
                    NotifyPropertyChanged("DisplayImageSource");
                    // The width and height notifications are raised together with the image,
                    // although their values come from their own setters and do not change here.
                    NotifyPropertyChanged("DisplayImageWidth");
                    NotifyPropertyChanged("DisplayImageHeight");
                }
            }
        }

        /// <summary>
        /// Gets or sets the displayed width of the current image.
        /// </summary>
        public double DisplayImageWidth
        {
            get
            {
                return _displayImageWidth;
            }
            set
            {
                if (value != _displayImageWidth)
                {
                    _displayImageWidth = value;
                    NotifyPropertyChanged("DisplayImageWidth");
                }
            }
        }

        /// <summary>
        /// Gets or sets the displayed height of the currently displayed image.
        /// </summary>
        public double DisplayImageHeight
        {
            get
            {
                return _displayImageHeight;
            }
            set
            {
                if (value != _displayImageHeight)
                {
                    _displayImageHeight = value;
                    NotifyPropertyChanged("DisplayImageHeight");
                }
            }
        }

        /// <summary>
        /// Gets and sets the opacity for the untriggered inspection pending indicator.
        /// </summary>
        public bool UntriggeredInspectionPending
        {
            get
            {
                return _untriggeredInspectionPending;
            }
            set
            {
                if (value != _untriggeredInspectionPending)
                {
                    _untriggeredInspectionPending = value;

                    // The indicator is updated before the change notifications, so bindings see
                    // the new indicator state together with the flag.
                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged("UntriggeredInspectionPending");
                    NotifyPropertyChanged("UntriggeredInspectionPendingOpacity");
                }
            }
        }

        public double UntriggeredInspectionPendingOpacity
        {
            get
            {
                if (!_untriggeredInspectionPending)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets and sets the opacity for the untriggered changes pending indicator.
        /// </summary>
        public bool UntriggeredChangesPending
        {
            get
            {
                return _untriggeredChangesPending;
            }
            set
            {
                if (value != _untriggeredChangesPending)
                {
                    _untriggeredChangesPending = value;

                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged("UntriggeredChangesPending");
                    NotifyPropertyChanged("UntriggeredChangesPendingOpacity");
                }
            }
        }

        public double UntriggeredChangesPendingOpacity
        {
            get
            {
                if (!_untriggeredChangesPending)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets and sets the Live Inspections started counter.  When
        /// the started count is greater than the finished count an inspection
        /// is running for a live inspection.  The image area will show
        /// ShowInspectionRunning indicator while there are live inspections
        /// in progress.  The indicator is shown until the results indicator
        /// replaces it, which indicates that an inspection has processed and
        /// a result is available.
        /// </summary>
        public uint LiveInspectionsStarted
        {
            set
            {
                if (_liveInspectionsStarted != value)
                {
                    // Start is the odd-numbered event.
                    _liveInspectionsStarted = value;

                    // Passing true signals that a new inspection has started, which restarts the
                    // running hold. A finish update calls without it.
                    UpdateStatusAreaIndicator( true );

                    NotifyPropertyChanged("LiveInspectionRunning");
                    NotifyPropertyChanged("LiveInspectionRunningOpacity");
                }
            }
        }

        /// <summary>
        /// Gets and sets the Inspections finished counter.  When the
        /// started count is greater than the finished count an inspection
        /// is being processed.  The image area will show
        /// ShowInspectionRunning indicator while there are live inspections
        /// still in progress, and then it will show ShowWaitForResults until
        /// the next started count update is received.  Any subsequent
        /// finished counter updates will be ignored because the indicator
        /// has already switched to the "waiting for results" state.
        /// </summary>
        public uint LiveInspectionsFinished
        {
            set
            {
                if (_liveInspectionsFinished != value)
                {
                    // Finish is the even-numbered event.
                    _liveInspectionsFinished = value;

                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged("LiveInspectionRunning");
                    NotifyPropertyChanged("LiveInspectionRunningOpacity");
                }
            }
        }

        public bool LiveInspectionRunning
        {
            get
            {
                // While this is true, lower-priority waiting-for-trigger updates are suppressed
                // except when a new start arrives.
                return (_liveInspectionsStarted > _liveInspectionsFinished);
            }
        }

        public double LiveInspectionRunningOpacity
        {
            get
            {
                if (!LiveInspectionRunning)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets and sets the opacity for the the remote teach inspection pending indicator.
        /// </summary>
        public bool RemoteTeachLatched
        {
            get
            {
                return _remoteTeachLatched;
            }
            set
            {
                if (value != _remoteTeachLatched)
                {
                    _remoteTeachLatched = value;

                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged("RemoteTeachLatched");
                    NotifyPropertyChanged("RemoteTeachLatchedOpacity");
                }
            }
        }

        public double RemoteTeachLatchedOpacity
        {
            get
            {
                if (!_remoteTeachLatched)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets and sets the opacity for the applying changes indicator.
        /// </summary>
        public bool ApplyingChanges
        {
            get
            {
                return _applyingChanges;
            }
            set
            {
                if (value != _applyingChanges)
                {
                    _applyingChanges = value;

                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged( "ApplyingChanges" );
                    NotifyPropertyChanged( "ApplyingChangesOpacity" );
                }
            }
        }

        public double ApplyingChangesOpacity
        {
            get
            {
                if ( !_applyingChanges )
                {
                    return 0;
                }
                return 1;
            }
        }

        public bool TrainingPattern
        {
            get
            {
                return _trainingPattern;
            }
            set
            {
                if(value != _trainingPattern)
                {
                    _trainingPattern = value;

                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged("TrainingPattern");
                    NotifyPropertyChanged("TrainingPatternOpacity");
                }
            }
        }

        public double TrainingPatternOpacity
        {
            get
            {
                if(!_trainingPattern)
                {
                    return 0;
                }
                return 1;
            }
        }

        public bool ActivateInspectionPending 
        {
            get 
            {
                return _activateInspectionPending;
            }

            set 
            {
                if(value != _activateInspectionPending)
                {
                    _activateInspectionPending = value;

                    UpdateStatusAreaIndicator();

                    NotifyPropertyChanged("ActivateInspectionPending");
                    NotifyPropertyChanged("ActivateInspectionPendingOpacity");
                }
            }
        }

        public double ActivateInspectionPendingOpacity 
        {
            get 
            {
                if(!_activateInspectionPending)
                {
                    return 0;
                }

                return 1;
            }            
        }

        /// <summary>
        /// Gets and sets the currently displayed indicator shown to the 
        /// user to provide more feedback about what the status is.
        /// </summary>
        public StatusAreaIndicatorType StatusAreaIndicator
        {
            get
            {
                return _statusAreaIndicator;
            }
            // The private setter means only the state logic in this class can choose which
            // indicator is shown.
            private set
            {
                if (_statusAreaIndicator != value)
                {
                    _statusAreaIndicator = value;
                    NotifyPropertyChanged("StatusAreaIndicator");
                }
            }
        }

        /// <summary>
        /// Gets and sets the opacity for the StatusAreaIndicator.
        /// </summary>
        public bool StatusAreaIndicatorActive
        {
            get
            {
                return _statusAreaIndicatorActive;
            }
            private set
            {
                if (_statusAreaIndicatorActive != value)
                {
                    _statusAreaIndicatorActive = value;
                    NotifyPropertyChanged("StatusAreaIndicatorActive");
                    NotifyPropertyChanged("StatusAreaIndicatorActiveOpacity");
                }
            }
        }

        public double StatusAreaIndicatorActiveOpacity
        {
            get
            {
                if (!_statusAreaIndicatorActive)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets the collection of all regions of interest to show on the image.
        /// </summary>
        public InspectionROIs InspectionROIs
        {
            get
            {
                return _inspectionROIs;
            }
        }

        /// <summary>
        /// Gets the collection of all regions of interest to show on the image.
        /// Not visible to the users but used for resize mouse cursor reset.
        /// </summary>
        public ObservableCollection<ROIViewModel> RegionsOfInterest 
        {
            get { return _allROIs; }
        }

        /// <summary>
        /// Gets and sets the current pixel annotations.
        /// </summary>
        public ImageSource SingleToolPixelAnnotationsImageSource
        {
            get
            {
                return _singleToolPixelAnnotationsImageSource;
            }

            set
            {
                if ( value == _singleToolPixelAnnotationsImageSource ) return;

                _singleToolPixelAnnotationsImageSource = value;
                NotifyPropertyChanged( "SingleToolPixelAnnotationsImageSource" );
            }
        }

        /// <summary>
        /// Gets and sets the visibility for the current pixel annotation image.
        /// 
        /// IMPORTANT NOTE: Yes, this has both a getter and a setter for the TESTS only.
        /// </summary>
        public Visibility SingleToolPixelAnnotationsVisibility
        {
            get
            {
                // In visibleNone mode this always returns Collapsed, whatever value is stored.
                if ( _globalVisibility == GlobalVisibilityType.visibleAll ||
                     _globalVisibility == GlobalVisibilityType.visibleSelectedTool )
                    return _singleToolPixelAnnotationsVisibility;
                else
                    return Visibility.Collapsed;
            }

            set
            {
                if ( value == _singleToolPixelAnnotationsVisibility ) return;

                _singleToolPixelAnnotationsVisibility = value;
                NotifyPropertyChanged( "SingleToolPixelAnnotationsVisibility" );
            }
        }

        /// <summary>
        /// Gets and sets the current pixel annotations image source. These
        /// are the ones that are dependent on the master inspection.
        /// </summary>
        public ImageSource MasterPixelAnnotationsImageSource
        {
            get
            {
                return _masterPixelAnnotationsImageSource;
            }

            set
            {
                if ( value == _masterPixelAnnotationsImageSource ) return;

                _masterPixelAnnotationsImageSource = value;
                NotifyPropertyChanged( "MasterPixelAnnotationsImageSource" );
            }
        }

        /// <summary>
        /// Gets and sets the visibility for the master pixel annotations
        /// image. This is only visible when the current tool has no pixel 
        /// annotations.
        /// 
        /// NOTE: This getter and setter are provided for testing purposes only.
        /// </summary>
        public Visibility MasterPixelAnnotationsVisibility
        {
            get
            {
                // In selected-tool mode, master annotations show only when no tool is selected.
                if ( _globalVisibility == GlobalVisibilityType.visibleAll ||
                     (_globalVisibility == GlobalVisibilityType.visibleSelectedTool && _toolVM == null) )
                    return _masterPixelAnnotationsVisibility;
                else
                    return Visibility.Collapsed;
            }

            set
            {
                if ( value == _masterPixelAnnotationsVisibility ) return;

                _masterPixelAnnotationsVisibility = value;
                NotifyPropertyChanged( "MasterPixelAnnotationsVisibility" );
            }
        }

        /// <summary>
        /// Gets and sets the opacity of the pixel annotations.
        /// </summary>
        public double MasterPixelAnnotationsOpacity
        {
            get
            {
                return _masterPixelAnnotationsOpacity;
            }
            set
            {
                if ( value == _masterPixelAnnotationsOpacity ) return;

                _masterPixelAnnotationsOpacity = value;
                NotifyPropertyChanged( "MasterPixelAnnotationsOpacity" );
            }
        }

        /// <summary>
        /// Updates the pixel annotations visibility on the ROI adorners and the image area models.
        /// </summary>
        public void UpdatePixelAnnotationsVisibility()
        {
            NotifyPropertyChanged("MasterPixelAnnotationsVisibility");
            NotifyPropertyChanged("SingleToolPixelAnnotationsVisibility");
        }

        /// <summary>
        /// Calling this method is a hack that fixes a really obtuse display bug where the vector annotations on the
        /// image aren't drawn until something forces them to redraw. Unless calling this method is done when the
        /// image area becomes visible, you don't need to use it.
        /// </summary>
        public void BumpVectorAnnotationCanvas()
        {
            NotifyPropertyChanged("VectorAnnotationCanvas");
        }

        /// <summary>
        /// Gets the image area vector annotation canvas.
        /// </summary>
        public Canvas VectorAnnotationCanvas
        {
            get
            {
                return _vectorAnnotationCanvas;
            }
        }

        /// <summary>
        /// Gets a handle to the R.O.I. list box.
        /// </summary>
        public ListBox ROIListBox
        {
            get
            {
                // The lock makes the lazy creation happen once across threads. Creation is
                // marshalled through ViewModelBase.Invoke because a ListBox is a WPF control.
                lock(this)
                {
                    if (_roiListBox == null)
                    {
                        ViewModelBase.Invoke(() =>
                        {
                            _roiListBox = new ListBox();
                        });
                    }

                    return _roiListBox;
                }
            }
        }
        /// <summary>
        /// Gets or sets whether all graphics are displayed on the image area.
        /// </summary>
        public bool VisibleAll
        {
            get
            {
                return _globalVisibility == GlobalVisibilityType.visibleAll;
            }
            set
            {
                // Setting false does nothing. The three Visible* properties act as radio options,
                // and only setting one of them to true changes the mode.
                if ( value )
                { 
                    _globalVisibility = GlobalVisibilityType.visibleAll;
                    UpdateGlobalVisibility();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether just the current tool and master tool graphics are displayed on the image area.
        /// </summary>
        public bool VisibleSelectedTool
        {
            get
            {
                return _globalVisibility == GlobalVisibilityType.visibleSelectedTool;
            }
            set
            {
                if ( value )
                {
                    _globalVisibility = GlobalVisibilityType.visibleSelectedTool;
                    UpdateGlobalVisibility();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether no graphics are displayed on the image area, including the image.
        /// </summary>
        public bool VisibleNone
        {
            get
            {
                return _globalVisibility == GlobalVisibilityType.visibleNone;
            }
            set
            {
                if ( value )
                {
                    _globalVisibility = GlobalVisibilityType.visibleNone;
                    UpdateGlobalVisibility();
                }
            }
        }

        /// <summary>
        /// Updates the all graphics visibility to all ToolVMs.  This is not saved in the ToolVM so it must be done on tool
        /// switch for the new tool.
        /// </summary>
        private void UpdateGlobalVisibility()
        {
            // Throws a NullReferenceException if called before ToolsVMCollection is set.
            foreach ( var toolVM in _toolsVMCollection )
            {
                toolVM.GlobalVisibility = _globalVisibility;
            }

            NotifyPropertyChanged( "MasterPixelAnnotationsVisibility" );
            NotifyPropertyChanged( "SingleToolPixelAnnotationsVisibility" );
        }

        /// <summary>
        /// Gets and sets whether Auto Exposure is currently running for the camera.
        /// </summary>
        public bool IsAutoExposing
        {
            get
            {
                // Null, the undetermined start state, reads as false.
                return _isAutoExposing == true;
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
        /// Gets whether this sensor is opened in inspection log view (already opened elsewhere).
        /// </summary>
        public bool IsInspectionLogsView
        {
            get
            {
                return _sensorContext != null && _sensorContext.IsLocked;
            }
        }

        #region Part Status Indicators

        /// <summary>
        /// Gets and sets the current total passes for the lifetime of the application.
        /// </summary>
        public int Passed
        {
            get
            {
                return _passed;
            }
            set
            {
                Set(() => Passed, ref _passed, value);
            }
        }

        /// <summary>
        /// Gets and sets the current total fails for the lifetime of the application.
        /// </summary>
        public int Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                Set(() => Failed, ref _failed, value);
            }
        }

        /// <summary>
        /// Gets and sets the current total triggers that were missed for the lifetime
        /// of the application.
        /// </summary>
        public int Missed
        {
            get
            {
                return _missed;
            }
            set
            {
                Set(() => Missed, ref _missed, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the status is passed.  This moniker will show a thumbs
        /// up when status is true (passed) and a thumbs down (fail) when the status is false.
        /// </summary>
        public bool Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Gets and sets the name of the inspection to show as the name in the status area of the image view.
        /// </summary>
        public string InspectionName
        {
            get
            {
                return _inspectionName;
            }
            set
            {
                Set(() => InspectionName, ref _inspectionName, value);
            }
        }

        #endregion // Part Status Indicators

        #region ROI Moniker Settings Controls

        /// <summary>
        /// Gets the command to save to user settings the changes made on the roi moniker sliders
        /// when the change is complete.
        /// </summary>
        public DelegateCommand<string> MonikerSettingsSliderChangeCompletedCommand
        {
            get { return _MonikerSettingsSliderChangeCompletedCommand; }
        }

        /// <summary>
        /// Gets and sets whether the settings panel is open for the ROI Monikers
        /// </summary>
        public bool IsROIMonikerSettingsOpen
        {
            get { return _isROIMonkerSettingsOpen; }
            set
            {
                _isROIMonkerSettingsOpen = value;
                NotifyPropertyChanged( "IsROIMonikerSettingsOpen" );
            }
        }

        /// <summary>
        /// Gets the ROIMoniker visibily options. A dictionary of visible option description and visibility options.
        /// </summary>
        public Dictionary<string, Visibility> MonikerVisibilityOptions 
        {
            get
            {
                // A new dictionary is built on each read, so the texts follow the current
                // language.
                return new Dictionary<string, Visibility>
                {
                    { LanguageConverter.ConvertTextKey( TextKey.ON ), Visibility.Visible },
                    { LanguageConverter.ConvertTextKey( TextKey.OFF ), Visibility.Collapsed }
                };
            }

            private set
            {
                NotifyPropertyChanged("MonikerVisibilityOptions");
            }
        }

        /// <summary>
        /// Gets and sets the roi moniker controls visibility. 
        /// This is the visibility of the roi moniker slider bar which is set for turning on and off the slider bar.
        /// </summary>
        public Visibility MonikerControlsVisibility
        {
            get
            {
                // An empty setting defaults to Visible. Text that is not a Visibility name throws
                // from Enum.Parse.
                return (Visibility)Enum.Parse(typeof(Visibility), Settings.Default.ImageROILabelControlVisibility != string.Empty ? Settings.Default.ImageROILabelControlVisibility : System.Windows.Visibility.Visible.ToString());
            }
            set
            {
                Settings.Default.ImageROILabelControlVisibility = value.ToString();
                Settings.Default.Save();

                NotifyPropertyChanged("MonikerControlsVisibility");
            }
        }

        /// <summary>
        /// Gets and sets the height of the ROI monikers.
        /// </summary>
        public double MonikerHeight
        {
            get { return _monikerHeight; }
            set 
            {
                _monikerHeight = value;
                NotifyPropertyChanged("MonikerHeight");
            }
        }

        /// <summary>
        /// Gets and sets the opacity of the ROI monikers.
        /// 
        /// Note the max opacity of ROIMoniker's opacity is 1 and the max opacity of matched shape annotation is 65%
        /// </summary>
        public double MonikerOpacity
        {
            get { return _monikerOpacity; }
            set 
            {
                _monikerOpacity = value;
                MonikerMatchAnnotationOpacity = value;
                NotifyPropertyChanged("MonikerOpacity"); 
            }
        }

        /// <summary>
        /// Gets and sets the opacity of the matched shape annotation on the ROI Monikers 
        /// </summary>
        public double MonikerMatchAnnotationOpacity {
            get { return _monikerMatchAnnotationOpacity; }
            set
            {
                // The stored value is scaled by 0.65. For example, 0.5 stores 0.325, so the getter
                // does not return what was assigned.
                _monikerMatchAnnotationOpacity = value * MONIKER_MAX_MATCH_ANNOTATION_OPACITY; 
                NotifyPropertyChanged("MonikerMatchAnnotationOpacity"); 
            }
        }

        /// <summary>
        /// Gets and sets the gripper size for the resize roi visual.
        /// </summary>
        public double GripperSize
        {
            get { return _gripperSize; }
            set 
            {
                _gripperSize = value;
                ZoomLevels.UserAdjustedScaleFactor = value;
                // Assigning the current entry back to ZoomEntry pushes the scale factors to every
                // ROI and tool again, so the new gripper scale takes effect.
                ZoomEntry = _zoomEntry;
                NotifyPropertyChanged("GripperSize"); 
            }
        }

        /// <summary>
        /// Gets or sets the calibration settings for the current image. (Used to recalculate
        /// results for inspection logs.)
        /// </summary>
        public TransformSettings CalibrationSettings
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or set whether the ImageView will be given keyboard focus due to
        /// having just lost focus.
        /// </summary>
        public bool JustGotKeybordFocus
        {
            get;
            set;
        }
        #endregion // ROI Moniker Settings Controls

        #endregion // Bindings to properties set initially & then set from within the view model
        #region Fields

        private int _passed = 0;
        private int _failed = 0;
        private int _missed = 0;
        private bool _status = false;

        private string _inspectionName;

        private double
                _monikerHeight = 0,
                _monikerOpacity = 0,
                _monikerMatchAnnotationOpacity = MONIKER_MAX_MATCH_ANNOTATION_OPACITY,
                _gripperSize = 1;

        private bool
            _isROIMonkerSettingsOpen = false;

        /// <summary>
        /// The command that saves the ROI moniker settings once a slider change is complete.
        /// </summary>
        private readonly DelegateCommand<string> _MonikerSettingsSliderChangeCompletedCommand;

        /// <summary>
        /// Container for all regions of interest, whether from a tool or from an
        /// inspection.
        /// </summary>
        private InspectionROIs _inspectionROIs = new InspectionROIs();

        /// <summary>
        /// Contains all of the tools that are in this inspection.
        /// </summary>
        private ObservableCollection<ToolViewModel> _toolsVMCollection;
        private NotifyCollectionChangedEventHandler _roiCollectionChanged;

        /// <summary>
        /// Set to the current tool that is selected by the user for main processing.
        /// </summary>
        private readonly SensorContext _sensorContext;
        private ToolViewModel _toolVM;

        /// <summary>
        /// Contains all of the Regions of Interest from all of the tools that are in this inspection.
        /// </summary>
        private ObservableCollection<ROIViewModel> _allROIs;

        /// <summary>
        /// Track the currently selected R.O.I., if there is one.
        /// </summary>
        private ROIViewModel _selectedROI;

        /// <summary>
        /// The R.O.I. list box, created on first use.
        /// </summary>
        private ListBox _roiListBox;

        /// <summary>
        /// Holds the x,y offset of the R.O.Is due to cropping on the camera.
        /// </summary>
        private double
            _fovOffsetX = 0,
            _fovOffsetY = 0;

        /// <summary>
        /// Holds the dimensions for the image area display.
        /// </summary>
        private double
            _displayImageWidth = 10,
            _displayImageHeight = 10;

        /// <summary>
        /// Holds the zoom scale factors for the current zoom level.
        /// </summary>
        private ZoomLevels.Entry _zoomEntry = ZoomLevels.Entries[ZoomLevels.DefaultIndex];

        /// <summary>
        /// Holds the current zoom level index.
        /// </summary>
        private int _currentZoomValue;

        /// <summary>
        /// Determines which graphics are displayed on the image area.
        /// </summary>
        private GlobalVisibilityType _globalVisibility = GlobalVisibilityType.visibleSelectedTool;

        #region Image Properties

        /// <summary>
        /// The overall display image.
        /// </summary>
        private ImageSource _displayImageSource;

        /// <summary>
        /// The overall annotation image.
        /// </summary>
        private ImageSource _masterPixelAnnotationsImageSource;
        private ImageSource _singleToolPixelAnnotationsImageSource;

        /// <summary>
        /// The image area vector annotation canvas.
        /// </summary>
        private Canvas _vectorAnnotationCanvas;

        /// <summary>
        /// Holds the visibility of the master pixel annotations which are only
        /// visible when the current tool has no pixel annotations.
        /// </summary>
        private Visibility
            _masterPixelAnnotationsVisibility = Visibility.Visible,
            _singleToolPixelAnnotationsVisibility = Visibility.Collapsed;

        /// <summary>
        /// Holds the opacity of the master pixel annotations.
        /// </summary>
        private double _masterPixelAnnotationsOpacity = 1.0;
        #endregion // Image Properties

        #region Inspection R.O.I. Status Indicators

        /// <summary>
        /// Holds the currently displayed status indicator and whether it is shown.
        /// </summary>
        private StatusAreaIndicatorType _statusAreaIndicator
            = StatusAreaIndicatorType.NONE;
        private bool _statusAreaIndicatorActive = false;
        private bool _untriggeredInspectionPending;
        private bool _untriggeredChangesPending;

        /// <summary>
        /// Trigger _untriggeredChangesPending after the allotted time so that, in case
        /// the time between local parameter changes coming in is very small, it would
        /// be distracting to have the "outdated results" status flickering on and off.
        /// </summary>
        private Timer _untriggeredChangesPendingTimer = new Timer();

        /// <summary>
        /// Holds the counts of live inspections started and finished.
        /// </summary>
        private uint _liveInspectionsStarted = 0;
        private uint _liveInspectionsFinished = 0;

        /// <summary>
        /// Trigger LiveInspectionRunning after the allotted time so that, in case
        /// the time between local inspections coming in is very small, it would
        /// be distracting to have the "inspections running" status flickering
        /// on and off until the first results come in.
        /// </summary>
        private Timer _liveInspectionRunningTimer
            = new Timer();

        /// <summary>
        /// Holds the opacity of the indicator for when the remote teach button latch 
        /// is engaged.
        /// </summary>
        private bool _remoteTeachLatched = false;

        /// <summary>
        /// Holds a boolean to indicate that the camera is in the process of
        /// applying changes when a saved job is loaded or a recipe is applied
        /// via the recipe manager.
        /// </summary>
        private bool _applyingChanges = false;

        /// <summary>
        /// Track a boolean to indicate that the camera is in the process of
        /// training pattern via the training pattern mode.
        /// </summary>
        private bool _trainingPattern = false;

        /// <summary>
        /// Track a boolean to indicate that the camera is in the process of
        /// activate inspection.
        /// </summary>
        private bool _activateInspectionPending = false;

        private bool? _isAutoExposing = null;  // Undetermined at start. 

        #endregion // Inspection R.O.I. Status Indicators

        #endregion // Fields

        #region IDisposable Members

        /// <summary>
        /// Dispose method for cleanning up the ImageAreaViewModel resources.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
        }

        public void Dispose()
        {
            // Unsubscribes from the event sources that InitializeInspectionStatusCapture attached
            // to. The ToolsVMCollection setter calls this before replacing the tools.
            if (_sensorContext.SensorController != null)
            {
                _sensorContext.SensorController.LiveDeviceStatusService.RawDeviceStatus.PropertyChanged
                    -= RawDeviceStatus_PropertyChanged;
            }
            Sensor sensor = _sensorContext.InspectionNotifier.Sensor;

            if ( sensor != null && sensor.Inspection.StatusValue != null )
            {
                sensor.Inspection.InspectionStatusValue.PropertyChanged
                    -= InspectionStatusValue_PropertyChanged;
            }

            if( _toolsVMCollection != null ) 
                _toolsVMCollection.CollectionChanged -= _roiCollectionChanged;

            if (_allROIs != null)
            {
                _allROIs.Clear();
                _allROIs = null;
            }

            // Disposed here, but the same _inspectionROIs instance is reused by AddLayer in the
            // ToolsVMCollection setter afterwards.
            _inspectionROIs.Dispose();

            // All of these ImageSource objects can leak memory if they're not explicitly nulled
            //  out. Creating and deleting ImageSources in our code is a very expensive process,
            //  so make sure we're not leaving one on the heap that isn't being used.
            DisplayImageSource = null;
            MasterPixelAnnotationsImageSource = null;
            SingleToolPixelAnnotationsImageSource = null;

            if( _vectorAnnotationCanvas != null )
            {
                _vectorAnnotationCanvas.Children.Clear();
            }

            // Detaches from the settings object. Otherwise the settings object would keep this
            // view model alive and reload settings into it.
            Settings.Default.PropertyChanged -= OnUserSettingsPropertyChanged;
        }

        ~ImageAreaViewModel()
        {
            // The finalizer only records that it ran; it releases nothing.
            DisposedObjectsTest.Add("~ImageAreaViewModel");
        }
        #endregion
    }
}
