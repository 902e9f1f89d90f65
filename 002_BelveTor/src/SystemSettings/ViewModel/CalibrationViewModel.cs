/*
 * Runs a sensor's calibration settings page. It keeps an editable TransformSettings copy of the
 * controller's calibration settings, which the mode combo box, the unit list and the scaled-mode
 * values change. That copy goes back to the controller through the apply command, or at once when
 * a point-calibration mode is chosen or left. It also follows the device's live calibration state.
 * Each change refreshes command availability, status text, summary errors and point pickers, and
 * pulls the RWC bytes from which InitializeCalibrations rebuilds one grid view model per stored
 * calibration. Leaving Uninitialized subscribes to inspection notifications so the camera tool
 * view model is rebuilt; returning to Uninitialized unsubscribes and drops it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BelveTor.Common.WeakEvents;
using BelveTor.ControlLibrary.UserControls.ViewModel;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.Common.DeviceStatus;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.ViewModel;
using static BelveTor.Converters.LanguageConverter;

namespace BelveTor.SystemSettings.ViewModel
{
    public class CalibrationViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the sensor whose FOV limits size the grids, the event aggregator used to
        /// publish CalibrationListUpdatedEvent, and the context handed to the tool and image-area
        /// view models.
        /// </summary>
        private readonly SensorContext _sensorContext;
        /// <summary>
        /// Source of the saved calibration settings, the available modes and units, the RWC
        /// calibration bytes and the live device status read by CalibrationState.
        /// </summary>
        private ISensorController _sensorController;
    
        /// <summary>
        /// Working copies of the scaled-mode pixel value, user value and multiplier.
        /// PopulateLocalSettings writes them directly, bypassing the property setters. Later edits
        /// go through ValuePixels, ValueUser and the local-settings change handler.
        /// </summary>
        private float _scaledModeValuePixels;
        private float _scaledModeValueUser;
        private float _scaledModeMultiplier;
        /// <summary>
        /// True while local edits have not been sent to the controller. It drives
        /// ApplyChangesCommand, the apply message and the close warning. PopulateLocalSettings,
        /// OnApplyChanges and the pushing branches of OnSetMode clear it.
        /// </summary>
        private bool _canApplyChanges;

        /// <summary>
        /// Panel flags for the current mode. OnTransformModeChanges sets at most one of them true
        /// and clears the rest.
        /// </summary>
        private bool _IsScaledUnits;
        private bool _IsOnePointCalibration;
        private bool _IsTwoPointCalibration;
        private bool _IsFourPointCalibration;
        private bool _IsNinePointCalibration;

        /// <summary>
        /// Entries taken from _TranslatedModes and _TranslatedUnits by matching their Type, so a
        /// saved mode or unit the controller does not offer finds no entry.
        /// </summary>
        private UnitsMode _currentTranslatedMode;
        private UnitsUnit _currentTranslatedUnit;
        private CalImageAreaViewModel _CalImgAreaVM;
        private ToolViewModel _CameraToolVM;
        /// <summary>
        /// State seen by the previous UpdateCalibrationState call. Comparing against it detects the
        /// moves into and out of Uninitialized that register or unregister the inspection
        /// notifications.
        /// </summary>
        private SensorCalibrationState _lastCalibrationState;

        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Rebuilt on every InitializeCalibrations call from the controller's RWC bytes; indexed by
        /// the same position as CalibrationGridVMList.
        /// </summary>
        private RWCCalibrations _rwcCalibrations;
       
        private ObservableCollection<CalibrationRWCPointGridViewModel> _calibrationGridVMList;
        private CalibrationRWCPointGridViewModel _selectedCalibrationInstanceVM;
        /// <summary>
        /// Backing field written only through Set inside SetCalibrationInstance. Because of this, a
        /// cancelled selection dialog leaves the visible index unchanged.
        /// </summary>
        private int _selectedCalibrationIndex;
        /// <summary>
        /// Set when the user confirms an abort of a calibration whose feedback was not computed.
        /// InitializeCalibrations consumes it once, after the state is back to Uninitialized, to
        /// reselect the first grid.
        /// </summary>
        private bool AbortedLastUninitializedCalibration;
        /// <summary>
        /// Backing field of SelectedMode. CurrentTranlatedMode and the cancel paths also write it
        /// directly, so they do not run SelectedMode's dialogs.
        /// </summary>
        private DisplayUnitMode _displayUnitMode;

        /// <summary>
        /// The editable settings copy. The same instance is kept for the lifetime of the view
        /// model; PopulateLocalSettings copies into it, so the PropertyChanged subscription stays
        /// valid.
        /// </summary>
        TransformSettings _localSettings = new TransformSettings();
        /// <summary>
        /// Filled once by PopulateAvailableCalibrationList, in the order the controller reports its
        /// available modes and units.
        /// </summary>
        private readonly IList<UnitsMode> _TranslatedModes = new List<UnitsMode>();
        private readonly IList<UnitsUnit> _TranslatedUnits = new List<UnitsUnit>();

        private BelveTor.Languages.TextKey _unitsTextKey = TextKey.GUI_TRANSFORMUNIT_NONE;
        private BelveTor.Languages.TextKey _messaageTextKey = TextKey.GUI_TRANSFORMMODE_ApplyNote;
        private TextKey _modeInfoText;

        /// <summary>
        /// Copied into every grid view model created by CreateNewCalibrationViewModelInstances.
        /// </summary>
        public ushort SensorFOVMaximumWidth { get; set; }
        public ushort SensorFOVMaximumHeight { get; set; }
        public CalibrationSummaryViewModel CalibrationSummaryVM { get; set; }

        #region Constructor/Destructor
        public CalibrationViewModel(SensorContext sensorContext, ISensorController controller,
            MainWindowViewModel mwvm)
        {
            _sensorContext = sensorContext;
            _sensorController = controller;
            _mainWindowViewModel = mwvm;

            CalibrationSummaryVM = new CalibrationSummaryViewModel();

            // Rebuilds the shared static ModeList before PopulateAvailableCalibrationList looks up
            // display entries in it.
            InitializeUnitComboBox();

            // Starts empty. InitializeCalibrations fills it once the RWC bytes arrive from the
            // server.
            CalibrationGridVMList = new ObservableCollection<CalibrationRWCPointGridViewModel>();
            PopulateAvailableCalibrationList();
            Sensor sensor = _sensorContext.InspectionNotifier.Sensor;
            // The casts keep only the low 16 bits, so FOV sizes are expected to fit a ushort.
            SensorFOVMaximumHeight = (ushort)sensor.FOVMaximumHeight;
            SensorFOVMaximumWidth = (ushort)sensor.FOVMaximumWidth;

            // Runs after the mode and unit lists exist, because it selects the current entries
            // from them by type.
            PopulateLocalSettings();

            // Attached only after PopulateLocalSettings, so changes made while loading do not
            // reach the Multiplier setter. That setter calls ApplyChangesCommand, which is not
            // created until below.
            _localSettings.PropertyChanged += LocalSettings_PropertyChanged;

            ApplyChangesCommand = new DelegateCommand(OnApplyChanges, CanApplyChanges);

            EditCalibrationCommand = new DelegateCommand(
                  OnEditCalibration, 
                  CanEditCalibration);

            CalibrateAndStartInspectionCommand = new DelegateCommand(
                  OnCalibrateAndStartInspection, 
                  CanCalibrateAndStartInspection);

            AbortAndStartInspectionCommand = new DelegateCommand(
                 OnAbortAndStartInspection, 
                 CanAbortAndStartInspection);

            // Only a "CalibrationSettings" change is acted on; it reloads the local copy from the
            // controller.
            ApplicationService.Instance.SensorSessionService.PropertyChanged += CalibrationSettings_PropertyChanged;

            // The lambda calls the handler on the target t handed back by the subscription and
            // captures nothing else, so the subscription holds no direct reference to this
            // instance.
            CloseInterruptManager.ConnectionInstance.CloseRequestedWeakSubscribe(
                this, (t, s, e) => t.ConnectionCloseBlocker_CloseRequested(s, e));

            _sensorController.LiveDeviceStatusService
                .AddWeakPropertyChangedEventHandler("CalibrationState", (s, e) =>
                {
                    // The device status comes on its port's thread; the grid and the point
                    // markers follow it on the UI thread.
                    BeginInvoke(new Action(UpdateCalibrationState));
                });

            // Runs once now so the page reflects the current state without waiting for a change.
            // CalImgAreaVM is still null at this point, so the picker edit-mode step is skipped;
            // InitializeCalibrations later finds it set.
            UpdateCalibrationState();

            _CalImgAreaVM = new CalImageAreaViewModel(_sensorContext, _sensorController, _mainWindowViewModel);
        }
        

        #endregion
        #region Private methods for Inspection notification
        /// <summary>
        /// Subscribe to inspection data from ActiveSet as need for the (two point)/(four point) 
        /// calibration mode. 
        /// </summary>
        private void RegisterCalibrationNotification()
        {
            // Each of the four sources ends in UpdateTools. EnterCalibrationMode calls this;
            // ExitCalibrationMode and Dispose undo it.
            _sensorController.Sensor.Inspection.Tools.CollectionChanged += Tools_CollectionChanged;
            _sensorController.CapturedInspectionReceived += _sensorController_CapturedInspectionReceived;
            _sensorController.NewInspectionInputsReceived += _sensorController_NewInspectionInputsReceived;
            _sensorController.NewInspectionDefinitionReceived += _sensorController_NewInspectionDefinitionReceived;
        }

        /// <summary>
        /// Unsubscribe from inspection data
        /// </summary>   
        private void UnRegisterCalibrationNotification()
        {
            _sensorController.Sensor.Inspection.Tools.CollectionChanged -= Tools_CollectionChanged;
            _sensorController.CapturedInspectionReceived -= _sensorController_CapturedInspectionReceived;
            _sensorController.NewInspectionInputsReceived -= _sensorController_NewInspectionInputsReceived;
            _sensorController.NewInspectionDefinitionReceived -= _sensorController_NewInspectionDefinitionReceived;

        }

        /// <summary>
        /// This handler and the three below it only refresh the camera tool; UpdateTools does its
        /// work on the UI thread.
        /// </summary>
        private void _sensorController_NewInspectionDefinitionReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            UpdateTools();
        }

        private void _sensorController_NewInspectionInputsReceived(object sender, ChangeSetNotifierEventArgs e)
        {
            UpdateTools();
        }

        private void _sensorController_CapturedInspectionReceived(object sender, EventArgs e)
        {
            UpdateTools();
        }

        private void Tools_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateTools();
        }
        #endregion

        /// <summary>
        /// Help text for the chosen mode, set by ChangeModeInfoText after every
        /// CurrentTranlatedMode change.
        /// </summary>
        public TextKey ModeInfoText
        {
            get { return _modeInfoText; }
            set
            {
                Set(() => ModeInfoText, ref _modeInfoText, value);
            }
        }

        /// <summary>
        /// Build the Camera tool view model based on the Camera tool from the latest Sensor.ActiveSet
        /// </summary>
        public void UpdateTools()
        {
            // The body runs later on the UI thread. It wraps the first tool whose type string is
            // "Camera". If that tool's name is empty, or it is already wrapped, the existing view
            // model is kept. _CameraToolVM is written directly rather than through
            // CameraToolParametersVM, hence the explicit notification at the end. With no sensor
            // or no tools it returns before notifying.
            BeginInvoke(new Action(() =>
            {
                Sensor sensor = _sensorController.Sensor;
                if (sensor == null || sensor.Inspection.Tools.Count == 0)
                {
                    return;
                }

                foreach (Tool tool in sensor.Inspection.Tools)
                {
                    if (tool.ToolTypeString == "Camera")
                    {
                        // Only the first camera tool is considered; the break stops the scan
                        // whether or not a new view model is built.
                        if (tool.ToolNameValue.ToString() == "" ||
                            (_CameraToolVM != null && _CameraToolVM.Tool == tool))
                        {
                            break;
                        }
                        _CameraToolVM = new ToolViewModel(_sensorContext, tool);
                        _CameraToolVM.ToolNameReadyOnly = true;
                        this._CameraToolVM.IsCameraCalibrationTool = true;
                        break;
                    }
                }
                NotifyPropertyChanged("CameraToolParametersVM");

            }));
        }
        
        /// <summary>
        /// Draws manual point pickers for the selected grid. It is assigned at the end of the
        /// constructor, so callers check it for null.
        /// </summary>
        public CalImageAreaViewModel CalImgAreaVM
        {
            get { return _CalImgAreaVM; }
            private set
            {
                if (value == _CalImgAreaVM)
                {
                    return;
                }
                _CalImgAreaVM = value;
                NotifyPropertyChanged("CalImgAreaVM");
            }
        }

        /// <summary>
        /// Exposes _CameraToolVM, which UpdateTools and ExitCalibrationMode write directly.
        /// </summary>
        public ToolViewModel CameraToolParametersVM
        {
            get { return _CameraToolVM; }
            private set
            {
                if (value == _CameraToolVM)
                {
                    return;
                }
                _CameraToolVM = value;
                NotifyPropertyChanged("CameraToolParametersVM");
            }
        }

        private void InitializeCalibrations()
        {
            // A fresh container each time, so point lists from an earlier read do not carry over
            // when the controller has no bytes yet.
            _rwcCalibrations = new RWCCalibrations();
            ReadCalibrationPointList();

            // Resizes the grid list to the calibration count and reuses existing instances.
            // Example: 2 grids and 4 calibrations creates grids 2 and 3; 5 grids and 3
            // calibrations removes grids 4 and 3.
            int numPoints = _rwcCalibrations.GetNumberOfCalibrations();
            int currentGridVMInstancesCount = CalibrationGridVMList.Count;

            if ((currentGridVMInstancesCount == 0) || (currentGridVMInstancesCount < numPoints))
            {
                CreateNewCalibrationViewModelInstances(numPoints, currentGridVMInstancesCount);
            }
            else
            {
                if (currentGridVMInstancesCount - numPoints > 0)
                {
                    // Removes from the end so the indexes of the grids that stay are unchanged.
                    for (int i = currentGridVMInstancesCount - 1; i >= numPoints; i--)
                    {
                        CalibrationGridVMList.RemoveAt(i);
                    }
                }
            }
            // Every kept grid, reused or new, is reloaded from its point list, so stale points are
            // replaced.
            UpdateCalibrationViewModelInstances(numPoints, 0);
            // Selection and pickers are refreshed only when the stored index is still inside the
            // list. The list is published below in either case.
            if (CalibrationGridVMList.Count > SelectedCalibrationIndex && SelectedCalibrationIndex >= 0)
            {
                // While the device is selecting points, the selection follows the first grid whose
                // list is Editing. Because that grid is not in ValidPoints status,
                // SetCalibrationInstance takes its branch without a dialog.
                if (CalibrationState == SensorCalibrationState.SelectingPoints)
                {
                    for (int i = 0; i < CalibrationGridVMList.Count; i++)
                    {
                        if (CalibrationGridVMList[i].PointList.Status == CalibrationPointList.PointListStatus.Editing)
                        {
                            SelectedCalibrationIndex = i;
                            break;
                        }
                    }
                }
                else if (AbortedLastUninitializedCalibration && CalibrationState == SensorCalibrationState.Uninitialized)
                {
                    SelectedCalibrationIndex = 0;
                    AbortedLastUninitializedCalibration = false;
                }
                // Reads whatever index the setter left. If a confirmation dialog was cancelled,
                // the previous grid stays selected.
                SelectedCalibrationInstanceVM = CalibrationGridVMList[SelectedCalibrationIndex];
                // Real-world points can be changed in every state except Uninitialized.
                SelectedCalibrationInstanceVM.AllowUserToChangeRealWorldPoints = CalibrationState != SensorCalibrationState.Uninitialized;
                // Pickers, the calibrate command and the summary are refreshed only when the grid
                // has points to show.
                if (SelectedCalibrationInstanceVM.CalibrationPointVMList != null && SelectedCalibrationInstanceVM.CalibrationPointVMList.Count > 0)
                {
                    CreateManualPointPickerControls(SelectedCalibrationInstanceVM);
                    CalibrateAndStartInspectionCommand.RaiseCanExecuteChanged();
                    UpdateCalibrationSummary();
                }
            }
            NotifyInspectionCameraTool();
        }


        /// <summary>
        /// Update the inspected image with the most current camera tool calibration changes.
        /// </summary>
        public void NotifyInspectionCameraTool()
        {
            // Publishes one entry per grid (slot, name, active flag) plus whether the current mode
            // is a point-calibration mode. It reads _currentTranslatedMode.Type, so a mode must
            // already be selected. InitializeCalibrations and the SelectedMode setter call it.
            CalibrationListUpdatedEventInfo evtArgs = new CalibrationListUpdatedEventInfo();
            evtArgs.IsCalibrationMode = IsCalibrationMode(_currentTranslatedMode.Type);
            foreach (var ci in CalibrationGridVMList)
            {
                evtArgs.AddCalibrationInfo(ci.CalibrationSlot, ci.CalibrationName, ci.IsCalibrationActive);
            }

            _sensorContext.EventAggregator.GetEvent<CalibrationListUpdatedEvent>().Publish(evtArgs);
        }
        
        /// <summary>
        /// Appends grids for indexes startIndex to noOfPoints - 1, each given the sensor FOV
        /// limits. If startIndex is not below noOfPoints it adds none.
        /// </summary>
        private void CreateNewCalibrationViewModelInstances(int noOfPoints, int startIndex)
        {
            for (int i = startIndex; i < noOfPoints; i++)
            {
                CalibrationRWCPointGridViewModel calibGridInstance = new CalibrationRWCPointGridViewModel(_sensorController); 
                calibGridInstance.SensorFOVMaximumHeight = SensorFOVMaximumHeight;
                calibGridInstance.SensorFOVMaximumWidth = SensorFOVMaximumWidth;
                CalibrationGridVMList.Add(calibGridInstance);
            }
        }
        /// <summary>
        /// Loads grid i from calibration point list i, for i from startIndex up to noOfPoints - 1;
        /// the list must already hold that many grids.
        /// </summary>
        private void UpdateCalibrationViewModelInstances(int noOfPoints, int startIndex)
        {
            for (int i = startIndex; i < noOfPoints; i++)
            {
                CalibrationRWCPointGridViewModel calibGridInstance = CalibrationGridVMList[i];
                CalibrationPointList pointList = _rwcCalibrations.GetCalibrationPointList(i);
                InitializeSelectedCalibration(calibGridInstance, pointList);
            }
        }
        /// <summary>
        /// Target of the SelectedCalibrationIndex setter; an index past the end of the list is
        /// ignored. A grid with valid points whose feedback is not computed needs confirmation: OK
        /// selects it and sends an edit command for its slot, Cancel changes nothing. Any other
        /// grid is selected at once, and its pickers, the calibrate command and the summary are
        /// refreshed.
        /// </summary>
        private void SetCalibrationInstance(int selectedIndex, int previousIndex)
        {
            if (CalibrationGridVMList.Count > selectedIndex)
            {
                CalibrationRWCPointGridViewModel injectedItem = CalibrationGridVMList[selectedIndex];
                bool isFeedbackComputed = injectedItem.PointList.Is_Calibration_Feedback_Computed;
                CalibrationPointList.PointListStatus status = injectedItem.PointList.Status;
                if (!isFeedbackComputed && status == CalibrationPointList.PointListStatus.ValidPoints)
                {
                    TextKey message = TextKey.GUI_CAMERA_CONFIRM_SELECT_CALIB_MESSAGE;

                    AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                    awvm.Buttons.Clear();
                    awvm.Buttons.Add(TextKey.GUI_BUTTON_OK, true);
                    awvm.Buttons.Add(TextKey.GUI_BUTTON_CANCEL, null);
                    awvm.Body.Add(message);
                    awvm.HeaderText = TextKey.GUI_UNSAVED_CAMERA_CAL;

                    object result = AlertWindowViewModel.Show(awvm);
                    // The OK button is registered with true and Cancel with null, so only OK
                    // yields a true bool; closing the window counts as cancel.
                    if (result is bool && (bool)result)
                    {
                        Set(() => SelectedCalibrationIndex, ref _selectedCalibrationIndex, selectedIndex);
                        SelectedCalibrationInstanceVM = injectedItem;

                        EditCalibration((uint)SelectedCalibrationInstanceVM.CalibrationSlot);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    Set(() => SelectedCalibrationIndex, ref _selectedCalibrationIndex, selectedIndex);
                    SelectedCalibrationInstanceVM = injectedItem;

                    CreateManualPointPickerControls(SelectedCalibrationInstanceVM);
                    CalibrateAndStartInspectionCommand.RaiseCanExecuteChanged();
                    UpdateCalibrationSummary();
                }
            }
        }
        /// <summary>
        /// Leaves _rwcCalibrations as freshly constructed when the controller has no value or no
        /// bytes yet.
        /// </summary>
        private void ReadCalibrationPointList()
        {
            ByteArrayValue rwc_value = _sensorController.RWCCalibrations;
            if (rwc_value != null && rwc_value.ActualValue != null)
            {
                _rwcCalibrations.ReadBytes(rwc_value.ActualValue.ToArray());
            }
        }
       
        private void InitializeSelectedCalibration(CalibrationRWCPointGridViewModel calibrationGridVM, 
            CalibrationPointList pointList)
        {
            // Picks the unit entry matching the list's spatial units. A list still set to None
            // falls back to Pixels while a point-calibration mode is current.
            UnitsUnit selectedUnitType = _TranslatedUnits.FirstOrDefault(e => e.Type == pointList.Calibration_UnitsSpatial);

            // If the units in the calibration list are still set to UnitsType.None, default
            // the units to uncalibrated pixels because we are in calibration mode.
            if (selectedUnitType.Type == UnitsType.None && IsCalibrationMode(CurrentTranlatedMode.Type))
            {
                selectedUnitType = _TranslatedUnits.FirstOrDefault(e => e.Type == UnitsType.Pixels);
            }

            calibrationGridVM.SelectedUnitType = selectedUnitType;
            // Uses CalibrationState as read at this moment to set up the grid's point list.
            calibrationGridVM.InitializeCalibrationPointList(pointList, CalibrationState);
        }
        /// <summary>
        /// Hands the grid to the image area and sets its edit mode, editable while selecting points
        /// or in any calibration error state. Without an image area or a grid nothing happens.
        /// </summary>
        private void CreateManualPointPickerControls(CalibrationRWCPointGridViewModel calibrationGridVM)
        {
            if (CalImgAreaVM != null && calibrationGridVM != null)
            {
                CalImgAreaVM.CreateManualPointPickerControls(calibrationGridVM);
                CalImgAreaVM.ChangeEditMode(AllowModificationOfPoints());
            }
        }

        /// <summary>
        /// The null checks let Dispose run after the session service or the sensor has gone.
        /// Removing an inspection handler that was never added has no effect for ordinary events.
        /// </summary>
        public override void Dispose()
        {
            if (_localSettings != null)
            {
                _localSettings.PropertyChanged -= LocalSettings_PropertyChanged;
            }

            if (ApplicationService.Instance != null && ApplicationService.Instance.SensorSessionService != null)
            {
                ApplicationService.Instance.SensorSessionService.PropertyChanged -=
                    CalibrationSettings_PropertyChanged;
            }

            if ((_sensorController != null) && (_sensorController.Sensor != null))
            {
                _sensorController.Sensor.Inspection.Tools.CollectionChanged -= Tools_CollectionChanged;
                _sensorController.CapturedInspectionReceived -= _sensorController_CapturedInspectionReceived;
                _sensorController.NewInspectionInputsReceived -= _sensorController_NewInspectionInputsReceived;
                _sensorController.NewInspectionDefinitionReceived -= _sensorController_NewInspectionDefinitionReceived;
            }

            base.Dispose();
        }

        /// <summary>
        /// Adds a blocking warning to a close request while edits are pending. It tests the raw
        /// flag, so pending edits warn even when the multiplier is out of range.
        /// </summary>
        private void ConnectionCloseBlocker_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            if (_canApplyChanges)
            {
                e.Warnings.Add(new CloseWarning(TextKey.GUI_CALIBRATION_APPLY_CONFIRMATION_MESSAGE, true));
            }
        }

        private DelegateCommand _CheckVisibilityCommand;
        /// <summary>
        /// Created on first use. The view passes the element as the command parameter; any other
        /// parameter is ignored, and a UIElement's IsVisible is copied.
        /// </summary>
        public DelegateCommand CheckVisibilityCommand
        {
            get
            {
                return _CheckVisibilityCommand ?? (_CheckVisibilityCommand = new DelegateCommand((a) =>
                {
                    UIElement elem = a as UIElement;
                    if (elem == null)
                    {
                        return;
                    }

                    IsVisible = elem.IsVisible;
                }));
            }
        }

        private bool _IsVisible;
        /// <summary>
        /// A change to hidden while valid changes are pending shows the exit-page alert. It is
        /// deferred through Task.Delay(1).ContinueWith, so the setter returns before the alert
        /// appears. Set returns false when the value is unchanged, so repeated values do nothing.
        /// </summary>
        private bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                if (Set(() => IsVisible, ref _IsVisible, value))
                {
                    if (!IsVisible && CanApplyChanges())
                    {
                        Task.Delay(1).ContinueWith((t) =>
                        {
                            TextKey message = TextKey.GUI_TRANSFORMMODE_ExitPage;
                            AlertWindowViewModel awvm = new AlertWindowViewModel(false)
                            {
                                BodyText = message,
                            };

                            AlertWindowViewModel.Show(awvm);
                        });
                    }
                    else if (_IsVisible)
                    {
                        CanApplyChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Combo-box entry for a transform mode. ToString gives the localized text through
        /// ConvertResource, using TextKeyName with TextFallbackValue as the fallback.
        /// </summary>
        public class UnitsMode : ILanguageResource
        {
            public TransformModeType Type { get; set; }
            public string TextKeyName { get; set; }
            public string TextFallbackValue { get; set; }

            public override string ToString()
            {
                return ConvertResource(this);
            }
        }

        /// <summary>
        /// Builds one translated entry per available mode. Example: TwoPointLinear gets key
        /// "GUI_TRANSFORMMODE_TwoPointLinear" with fallback "TwoPointLinear". A mode has a display
        /// entry only if ModeList lists it, and OnePointOffset is not listed. Units get a bare
        /// entry per type. The lists only grow, so this runs once, from the constructor.
        /// </summary>
        private void PopulateAvailableCalibrationList()
        {
            List<DisplayUnitMode> deviceMode = new List<DisplayUnitMode>();
            foreach (TransformModeType v in _sensorController.AvailableCalibrationModes)
            {
                UnitsMode t = new UnitsMode()
                {
                    Type = v,
                    TextKeyName = string.Format("GUI_TRANSFORMMODE_{0}", v),
                    TextFallbackValue = v.ToString(),
                };
                _TranslatedModes.Add(t);

                DisplayUnitMode m = GetDisplayUnitMode(t.Type);
                if (m != null)
                {
                    deviceMode.Add(m);
                }
            }

            AvailableDisplayUnitModes = deviceMode;

            foreach (BelveTor.Model.Common.UnitsType v in _sensorController.AvailableCalibrationUnits)
            {
                UnitsUnit t = new UnitsUnit()
                {
                    Type = v,
                };
                _TranslatedUnits.Add(t);
            }
        }

        /// <summary>
        /// Reloads the local copy from the controller. The scaled values go into backing fields so
        /// no apply flag is raised. Mode and unit then go through their setters, which may set
        /// _canApplyChanges, so the final reset marks the loaded state as unchanged.
        /// OnTransformModeChanges reapplies the panel flags even when the mode setter returned
        /// early for an unchanged entry.
        /// </summary>
        private void PopulateLocalSettings()
        {
            _localSettings.CopyFrom(_sensorController.CalibrationSettings);
            _scaledModeMultiplier = _localSettings.ScaledModeMultiplier;

            _scaledModeValuePixels = _localSettings.ScaledModeValuePixels;
            _scaledModeValueUser = _localSettings.ScaledModeValueUser;

            CurrentTranlatedMode = _TranslatedModes.FirstOrDefault(e => e.Type == _localSettings.TransformMode);
            CurrentTranslatedUnit = _TranslatedUnits.FirstOrDefault(e => e.Type == _localSettings.UnitsSpatial);
            _unitsTextKey = GetUnitsTextKey(_localSettings.UnitsSpatial);
            OnTransformModeChanges(_localSettings.TransformMode);

            _canApplyChanges = false;
        }

       

        /// <summary>
        /// Read from the live device status service on every access; nothing is cached here.
        /// </summary>
        private SensorCalibrationState CalibrationState
        {
            get
            {
                return _sensorController.LiveDeviceStatusService.CalibrationState;
            }
        }

        /// <summary>
        /// The states in which points may be modified and the calibrate and abort commands are
        /// enabled.
        /// </summary>
        private bool IsInCalibrationErrorState(SensorCalibrationState State)
        {
            return State == SensorCalibrationState.ImageFeedbackErrorInGrayscaleTable ||
                    State == SensorCalibrationState.ImageFeedbackErrorCalibrationState ||
                    State == SensorCalibrationState.ImageFeedbackErrorDistorationAlgorithm ||
                    State == SensorCalibrationState.ImageFeedbackErrorMapToRealUnitsMatrixInverse ||
                    State == SensorCalibrationState.ImageFeedbackErrorMapToRealUnitsMatrix ||
                    State == SensorCalibrationState.ImageFeedbackErrorNoSelectedCalibrationSlot ||
                    State == SensorCalibrationState.ImageFeedbackErrorNoCalibrationActiveSlot ||
                    State == SensorCalibrationState.ImageFeedbackErrorNN_Failure ||
                    State == SensorCalibrationState.ErrorDisabled ||
                    State == SensorCalibrationState.ErrorNotEnoughPointsVisible ||
                    State == SensorCalibrationState.ImageFeedbackErrorTooManyPointsVisible ||
                    State == SensorCalibrationState.ImageFeedbackErrorTooManyPointsNotVisible ||
                    State == SensorCalibrationState.ImageFeedbackErrorNotDefinedSourceOfRWC_Points ||
                    State == SensorCalibrationState.ErrorCalib ||
                    State == SensorCalibrationState.ErrorCalibFeedback ||
                    State == SensorCalibrationState.ErrorCalibFeedbackNotComputed ||
                    State == SensorCalibrationState.ErrorCantDistortImage ||
                    State == SensorCalibrationState.ErrorCalibrationState ||
                    State == SensorCalibrationState.ErrorCalibrationInitializing;
        }
        /// <summary>
        /// Runs on the UI thread for every device calibration-state change. It refreshes real-world
        /// point editing, RWC data when editing or uninitialized, status text, command availability
        /// in point modes, notification registration on transitions, listeners, picker edit mode
        /// and the summary.
        /// </summary>
        private void UpdateCalibrationState()
        {
            if (SelectedCalibrationInstanceVM != null)
            {
                SelectedCalibrationInstanceVM.AllowUserToChangeRealWorldPoints = CalibrationState != SensorCalibrationState.Uninitialized;
            }

            if (IsSensorInEditCalibrationMode() || CanEditCalibration())
            {
                // Each pull adds a completion handler that removes itself and queues
                // InitializeCalibrations.
                if (_sensorController.RWCCalibrations != null)
                {
                    _sensorController.RWCCalibrations.PullValueFromServer();
                    _sensorController.RWCCalibrations.ClientRequestCompleted += RWCCalibrations_ClientRequestCompleted;
                }
            }
            CalibrationSummaryVM.CalibrationStatusDescription = GetLocalizedStringForCalibrationState();

            // Command availability is refreshed only while the local mode is a point-calibration
            // mode, the only modes whose panel shows these commands.
            if (IsCalibrationMode(this._localSettings.TransformMode))
            {
                UpdateCalibrationWorkFlowUI();
            }

            // Registration happens only on leaving Uninitialized and removal only on returning to
            // it, so the inspection handlers are added and removed in pairs.
            if (_lastCalibrationState == SensorCalibrationState.Uninitialized
                && CalibrationState != SensorCalibrationState.Uninitialized)
            {
                EnterCalibrationMode();
            }
            else if (_lastCalibrationState != SensorCalibrationState.Uninitialized 
                    && CalibrationState == SensorCalibrationState.Uninitialized)
            {
                ExitCalibrationMode();
            }
            _lastCalibrationState = CalibrationState;

            FireCalibrationChangeStateEvent();

            if (CalImgAreaVM != null)
            {
                CalImgAreaVM.ChangeEditMode(AllowModificationOfPoints());
            }

            UpdateCalibrationSummary();
        }
        private bool AllowModificationOfPoints()
        {
            return IsSensorInEditCalibrationMode() || IsInCalibrationErrorState(this.CalibrationState);
        }
        /// <summary>
        /// Outside Uninitialized the error figures show dashes. In Uninitialized they show the
        /// selected grid's computed errors, or not-applicable when it does not exceed its minimum
        /// point limit.
        /// </summary>
        private void UpdateCalibrationSummary()
        {
            if (CalibrationState != SensorCalibrationState.Uninitialized)
            {
                CalibrationSummaryVM.SetErrorsToDash();
            }
            else
            {
                UpdateCalibrationErrors();
            }
        }
        private void UpdateCalibrationErrors()
        {
            if (_localSettings != null && SelectedCalibrationInstanceVM != null)
            {
                if (SelectedCalibrationInstanceVM.MoreThanMinLimit)
                {
                    CalibrationSummaryVM.UpdateCalibrationErrors(SelectedCalibrationInstanceVM);
                }
                else
                {
                    CalibrationSummaryVM.SetErrorsToNotApplicable(SelectedCalibrationInstanceVM);
                }
            }
        }

        /// <summary>
        /// Drops the camera tool view model so the panel empties once the device is back to
        /// Uninitialized.
        /// </summary>
        private void ExitCalibrationMode()
        {
            UnRegisterCalibrationNotification();

            _CameraToolVM = null;
            NotifyPropertyChanged("CameraToolParametersVM");
        }
        /// <summary>
        /// Builds the camera tool view model at once instead of waiting for the next inspection
        /// notification.
        /// </summary>
        private void EnterCalibrationMode()
        {
            RegisterCalibrationNotification();
            UpdateTools();
        }

        /// <summary>
        /// States without a case here, such as any added later to the enum, give an empty
        /// description.
        /// </summary>
        private string GetLocalizedStringForCalibrationState()
        {
            string desc = string.Empty;
            switch (CalibrationState)
            {
                case SensorCalibrationState.Uninitialized:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_UNINITIALIZED);
                    break;

                case SensorCalibrationState.SelectingPoints:                         
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_SELECTING_POINTS);
                    break;

                case SensorCalibrationState.ApplyingChanges:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_APPLYING_CHANGES);
                    break;

                case SensorCalibrationState.ApplyingNoCalibration:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_APPLYING_NO_CALIBRATION);
                    break;

                case SensorCalibrationState.ImageFeedbackGrayscaleFull:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_GRAYSCALEFULL);
                    break;

                case SensorCalibrationState.ImageFeedbackGrayscaleValueWhite:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_GRAYSCALE_VALUE_WHITE);
                    break;

                case SensorCalibrationState.ImageFeedbackGrayscaleValueBlack:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_GRAYSCALE_VALUE_BLACK);
                    break;

                case SensorCalibrationState.ImageFeedbackGrayscaleDone:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_GRAYSCALE_DONE);
                    break;

                case SensorCalibrationState.ImageFeedbackErrorInGrayscaleTable:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_STATUS_IN_IMAGE_FEEDBACK_DISTORTION_INIT_ERROR);                    
                    break;

                case SensorCalibrationState.ImageFeedbackErrorCalibrationState:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_CALIBRATION_STATE);
                   break;

                case SensorCalibrationState.ImageFeedbackErrorDistorationAlgorithm:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_DISTORTION_ALGORITHM);                   
                    break;

                case SensorCalibrationState.ImageFeedbackErrorMapToRealUnitsMatrixInverse:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_UNITS_INVERSE);                    
                    break;

                case SensorCalibrationState.ImageFeedbackErrorMapToRealUnitsMatrix:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_STATUS_IMAGE_FEEDBACK_UNITS_MATRIX);
                  break;

                case SensorCalibrationState.ImageFeedbackErrorNoSelectedCalibrationSlot:
                    desc = ConvertTextKey(TextKey.GUI_NO_SELECTED_CALIBRATION_SLOT);
                    break;

                case SensorCalibrationState.ImageFeedbackErrorNoCalibrationActiveSlot:
                    desc = ConvertTextKey(TextKey.GUI_STATUS_IMAGE_FEEDBACK_CALIBRATION_ACTIVE_SLOT);
                   break;

                case SensorCalibrationState.ImageFeedbackErrorNN_Failure:
                    desc = ConvertTextKey(TextKey.GUI_STATUS_IMAGE_FEEDBACK_NN_FAILURE);
                    break;

                case SensorCalibrationState.ImageFeedbackErrorTooManyPointsVisible:
                    desc = ConvertTextKey(TextKey.GUI_STATUS_IMAGE_FEEDBACK_TOO_MANY_POINTS_VISIBLE);
                    break;
                case SensorCalibrationState.ImageFeedbackErrorTooManyPointsNotVisible:
                    desc = ConvertTextKey(TextKey.GUI_STATUS_IMAGE_FEEDBACK_TOO_MANY_POINTS_NOT_VISIBLE);
                    break;
                case SensorCalibrationState.ImageFeedbackErrorNotDefinedSourceOfRWC_Points:
                    desc = ConvertTextKey(TextKey.GUI_STATUS_IMAGE_FEEDBACK_NOT_DEFINED_SOURCE_RWC);
                    break;

                case SensorCalibrationState.ErrorDisabled:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_STATUS_DISABLED);
                     break;

                case SensorCalibrationState.ErrorNotEnoughPointsVisible:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_STATUS_NOT_ENOUGH_PT);
                    break;
                    
                case SensorCalibrationState.ErrorCalib:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_STATUS_IN_FEEDBACK_CALIB);
                    break;

                case SensorCalibrationState.ErrorCalibFeedback:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_IN_FEEDBACK_CALIB);
                  break;

                case SensorCalibrationState.ErrorCalibFeedbackNotComputed:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_IN_FEEDBACK_NOT_COMPUTE);
                    break;

                case SensorCalibrationState.ErrorCantDistortImage:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_IN_FEEDBACK_DISTORM_IMAGE);
                    break;

                case SensorCalibrationState.ErrorCalibrationState:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_STATUS_CALIB_STATE);
                   break;

                case SensorCalibrationState.ErrorCalibrationInitializing:
                    desc = ConvertTextKey(TextKey.GUI_CALIBRATION_ERROR_IN_FEEDBACK_INITAZLIZING);
                  break;
            }
            return desc;
        }
        /// <summary>
        /// One-shot handler: it unsubscribes first, so each pull rebuilds the calibration list
        /// once.
        /// </summary>
        void RWCCalibrations_ClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
        {
            _sensorController.RWCCalibrations.ClientRequestCompleted -= 
                RWCCalibrations_ClientRequestCompleted;

            // The answer comes on the request thread; the calibration list is bound to the view.
            BeginInvoke(new Action(InitializeCalibrations));
        }

        /// <summary>
        /// Only the multiplier is mirrored. It goes through the Multiplier setter so the validation
        /// message and the apply command are refreshed.
        /// </summary>
        private void LocalSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScaledModeMultiplier")
            {
                Multiplier = _localSettings.ScaledModeMultiplier;
            }
        }

        /// <summary>
        /// Reacts to a change of the saved settings by reloading the local copy and notifying the
        /// bound properties. The property names must match the declarations, including the spelling
        /// "CurrentTranlatedMode".
        /// </summary>
        private void CalibrationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CalibrationSettings")
            {
                PopulateLocalSettings();

                NotifyPropertyChanged("ShowApplyChangesMessage");
                NotifyPropertyChanged("IsShowMessage");

                NotifyPropertyChanged("CurrentTranlatedMode");
                NotifyPropertyChanged("CurrentTranslatedUnit");
                NotifyPropertyChanged("UnitsTextKey");
                NotifyPropertyChanged("Multiplier");
                NotifyPropertyChanged("ValuePixels");
                NotifyPropertyChanged("ValueUser");
            }
        }

        /// <summary>
        /// Shows the panel for the mode and picks the hint text: by default the select-mode prompt,
        /// the apply note for Scaled, and the apply-none note when None replaces a Scaled
        /// selection. OldDisplayUnitMode comes from the SelectedMode setter. A mode outside the
        /// switch leaves the flags as they were.
        /// </summary>
        private void OnTransformModeChanges(TransformModeType mode)
        {
            // For none and scaled just reset the message text key
            MessageTextKey = TextKey.GUI_TRANSFORMMODE_SELECT_MODE_TO_CALIBRATE;
            switch (mode)
            {
                case TransformModeType.None:
                    IsOnePointCalibration = false;
                    IsTwoPointCalibration = false;
                    IsFourPointCalibration = false;
                    IsNinePointCalibration = false;
                    IsScaledUnits = false;
                    if (OldDisplayUnitMode?.ModeType == TransformModeType.Scaled)
                    {
                        MessageTextKey = TextKey.GUI_TRANSFORMMODE_ApplyNoteNone;
                    }
                    break;

                case TransformModeType.OnePointOffset:
                    IsOnePointCalibration = true;
                    IsTwoPointCalibration = false;
                    IsFourPointCalibration = false;
                    IsNinePointCalibration = false;
                    IsScaledUnits = false;
                    break;

                case TransformModeType.TwoPointLinear:
                    IsOnePointCalibration = false;
                    IsTwoPointCalibration = true;
                    IsFourPointCalibration = false;
                    IsNinePointCalibration = false;
                    IsScaledUnits = false;
                    break;

                case TransformModeType.FourPointLinear:
                    IsOnePointCalibration = false;
                    IsTwoPointCalibration = false;
                    IsFourPointCalibration = true;
                    IsNinePointCalibration = false;
                    IsScaledUnits = false;
                    break;

                case TransformModeType.NinePointLinear:
                    IsOnePointCalibration = false;
                    IsTwoPointCalibration = false;
                    IsFourPointCalibration = false;
                    IsNinePointCalibration = true;
                    IsScaledUnits = false;
                    break;

                case TransformModeType.Scaled:
                    IsOnePointCalibration = false;
                    IsTwoPointCalibration = false;
                    IsFourPointCalibration = false;
                    IsNinePointCalibration = false;
                    IsScaledUnits = true;
                    MessageTextKey = TextKey.GUI_TRANSFORMMODE_ApplyNote;
                    break;
            }
            NotifyPropertyChanged("IsApplyButtonVisible");
            NotifyPropertyChanged("ShowApplyChangesMessage");
        }

        /// <summary>
        /// The four point-based modes; None and Scaled are not calibration modes here.
        /// </summary>
        private bool IsCalibrationMode(TransformModeType mode)
        {
            return
                mode == TransformModeType.OnePointOffset ||
                mode == TransformModeType.TwoPointLinear ||
                mode == TransformModeType.FourPointLinear ||
                mode == TransformModeType.NinePointLinear;
        }

        public bool IsSensorInEditCalibrationMode()
        {
            return CalibrationState == SensorCalibrationState.SelectingPoints;
        }

        /// <summary>
        /// Whether the current sensor state of the camera is editable. 
        /// To read more about sensor state please refer to CalibrationState.cs
        /// </summary>
        /// <returns>true if allowed to modify the calibration points</returns>
        private bool CanEditCalibration()
        {
            // The edit command is enabled only from Uninitialized. Moving points while editing is
            // governed by AllowModificationOfPoints instead.
            return (CalibrationState == SensorCalibrationState.Uninitialized);
        }

        private bool AreAllRWCPointsActive()
        {
            // With no grid selected this is false, which keeps the calibrate command disabled
            // while selecting points.
            return SelectedCalibrationInstanceVM != null ?
                    SelectedCalibrationInstanceVM.AreAllRWCPointsActive() : false;
        }

        private void OnEditCalibration()
        {
            if (SelectedCalibrationInstanceVM != null)
            {
                EditCalibration((uint)SelectedCalibrationInstanceVM.CalibrationSlot);
            }
        }

        /// <summary>
        /// Does nothing without a selected grid or when the session service is not a
        /// VESessionService. The request names FourPointLinear with manual image points for the
        /// given slot, whatever mode is chosen.
        /// </summary>
        private void EditCalibration(uint SlotID)
        {
            if (SelectedCalibrationInstanceVM != null)
            {
                VESessionService sessionService = ApplicationService.Instance.SensorSessionService as VESessionService;
                if (sessionService != null)
                {
                    sessionService.SetEditCalibrationCommand(TransformModeType.FourPointLinear, 
                        ImagePointsModeType.Manual, SlotID);
                }               
            }
        }

        private bool CanCalibrateAndStartInspection()
        {
            // Enabled in any calibration error state, or while selecting points once every RWC
            // point of the selected grid is active.
            return (IsInCalibrationErrorState(CalibrationState) || (IsSensorInEditCalibrationMode() && AreAllRWCPointsActive()));
        }

        private void OnCalibrateAndStartInspection()
        {
            VESessionService sessionService = ApplicationService.Instance.SensorSessionService as VESessionService;
            if (sessionService != null)
            {
                // Sends the selected grid's user input bytes; with no grid selected the argument
                // is null.
                sessionService.ApplyCalibrationChanges(GetCalibrationUserInput());
            }
        }

        private bool CanAbortAndStartInspection()
        {
            return (IsInCalibrationErrorState(CalibrationState)
                    || CalibrationState == SensorCalibrationState.SelectingPoints
                    || CalibrationState == SensorCalibrationState.ApplyingNoCalibration);
        }
        /// <summary>
        /// Needs a selected grid. Confirmation is asked only when the grid has changes. The
        /// stronger unsaved message is used for a grid other than the first whose feedback is not
        /// computed. Example: grid 2, changed, not computed, OK pressed: the flag is set and the
        /// abort command is sent, and the first grid is reselected once the device is back in
        /// Uninitialized.
        /// </summary>
        private void OnAbortAndStartInspection()
        {
            bool proceed = true;
            if (SelectedCalibrationInstanceVM != null)
            {
                bool isChanged = SelectedCalibrationInstanceVM.IsChanged();
                bool isFeedbackComputed = SelectedCalibrationInstanceVM.PointList.Is_Calibration_Feedback_Computed;
                if (isChanged)
                {
                    AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                    awvm.Buttons.Clear();
                    awvm.Buttons.Add(TextKey.GUI_BUTTON_OK, true);
                    awvm.Buttons.Add(TextKey.GUI_BUTTON_CANCEL, null);
                    TextKey messagebody = TextKey.GUI_CAMERA_CONFIRM_ABORT_MESSAGE;
                    if (SelectedCalibrationIndex != 0 && !isFeedbackComputed)
                    {
                        messagebody = TextKey.GUI_CAMERA_CONFIRM_ABORT_UNSAVED_MESSAGE;
                    }
                        
                    awvm.Body.Add(messagebody);
                    awvm.HeaderText = TextKey.GUI_UNSAVED_CHANGES;
                    object result = AlertWindowViewModel.Show(awvm);
                    // Cancel returns null and a closed window yields no true, so either stops the
                    // abort.
                    if ((result == null) || ((result is bool) && !((bool)result)))
                    {
                        proceed = false;
                    }
                }
                if (proceed)
                {
                    if (!isFeedbackComputed)
                    {
                        AbortedLastUninitializedCalibration = true;
                    }
                    VESessionService sessionService = ApplicationService.Instance.SensorSessionService as VESessionService;
                    if (sessionService != null)
                    {
                        sessionService.SetAbortCalibrationCommand();
                    }
                }
            }
        }
        #region Commands
        private bool CanApplyChanges()
        {
            // Pending edits can be applied only while the multiplier is inside its valid range.
            return _canApplyChanges && !MultiplierValidationMessage.HasValue;
        }

        private void OnApplyChanges()
        {
            if (!_canApplyChanges)
            {
                return;
            }

            // Hands the local settings object to the controller. The command's CanExecute has
            // already checked the multiplier.
            _sensorController.CalibrationSettings = _localSettings;
            _canApplyChanges = false;
            NotifyPropertyChanged("ShowApplyChangesMessage");
        }

        public DelegateCommand ApplyChangesCommand { get; private set; }
       
        public DelegateCommand EditCalibrationCommand { get; private set; }
        public DelegateCommand CalibrateAndStartInspectionCommand { get; private set; }
        public DelegateCommand AbortAndStartInspectionCommand { get; private set; }
        #endregion

        /// <summary>
        /// Command availability 
        /// </summary>
        private void UpdateCalibrationWorkFlowUI()
        {
            if (EditCalibrationCommand != null)
            {
                EditCalibrationCommand.RaiseCanExecuteChanged();
            }
            if (CalibrateAndStartInspectionCommand != null)
            {
                CalibrateAndStartInspectionCommand.RaiseCanExecuteChanged();
            }
            if (AbortAndStartInspectionCommand != null)
            {
                AbortAndStartInspectionCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Updates the given settings for the mode. None disables them. Scaled applies the pixel
        /// and user values only when both are nonzero, falling back to Pixels when no unit is
        /// chosen. Point modes reset to that mode. A point mode is pushed at once if its feedback
        /// is computed. Leaving a point mode pushes the new settings at once. Example: with the
        /// controller in FourPointLinear and Scaled picked at 100 pixels to 5 units, the scaled
        /// settings are sent without Apply.
        /// </summary>
        private void OnSetMode(TransformSettings settings, TransformModeType mode)
        {          
            if (mode == TransformModeType.None)
            {
                settings.SetDisabled();
            }
            else if (mode == TransformModeType.Scaled)
            {
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                {
                    if (CurrentTranslatedUnit == null)
                    {
                        CurrentTranslatedUnit = _TranslatedUnits.FirstOrDefault(e => e.Type == UnitsType.Pixels);
                    }
                    settings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser,
                        CurrentTranslatedUnit.Type);
                }
            }
            else if (IsCalibrationMode(mode))
            {
                settings.ResetToCalilbrationMode(mode);
            }

            if (IsCalibrationMode(mode))
            {
                if (_localSettings.Calibration_Feedback_Computed)
                {
                    _sensorController.CalibrationSettings = _localSettings;
                }
                _canApplyChanges = false;
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
            else if (IsCalibrationMode(_sensorController.CalibrationSettings.TransformMode))
            {
                _sensorController.CalibrationSettings = _localSettings;
                _canApplyChanges = false;
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
            
            NotifyPropertyChanged("IsApplyButtonVisible");
        }

        /// <summary>
        /// Unit types not listed, including None, map to the NONE text key.
        /// </summary>
        public static TextKey GetUnitsTextKey(UnitsType type)
        {
            switch (type)
            {
                case UnitsType.Centimeters:
                    return TextKey.GUI_TRANSFORMUNIT_Centimeters;

                case UnitsType.Inches:
                    return TextKey.GUI_TRANSFORMUNIT_Inches;

                case UnitsType.Feet:
                    return TextKey.GUI_TRANSFORMUNIT_Feet;

                case UnitsType.Millimeters:
                    return TextKey.GUI_TRANSFORMUNIT_Millimeters;

                case UnitsType.Meters:
                    return TextKey.GUI_TRANSFORMUNIT_Meters;

                case UnitsType.Pixels:
                    return TextKey.GUI_TRANSFORMUNIT_Pixels;

                case UnitsType.Yards:
                    return TextKey.GUI_TRANSFORMUNIT_Yards;

                case UnitsType.Percent:
                    return TextKey.GUI_TRANSFORMUNIT_Percent;

                default:
                    return TextKey.GUI_TRANSFORMUNIT_NONE;
            }
        }

        public IList<TransformModeType> Modes
        {
            get { return _sensorController.AvailableCalibrationModes; }
        }

        /// <summary>
        /// Null or the current entry is ignored. Choosing the controller's saved mode applies it
        /// and clears pending edits. Otherwise pending edits are marked only when neither the new
        /// nor the saved mode is a point mode, for example None to Scaled. OnSetMode pushes point
        /// modes itself. _displayUnitMode is synced directly, without SelectedMode's dialogs, and
        /// is null for a mode with no display entry.
        /// </summary>
        public UnitsMode CurrentTranlatedMode
        {
            get
            {
                return _currentTranslatedMode;
            }
            set
            {
                if (value == null || value == _currentTranslatedMode)
                {
                    return;
                }
                if (value.Type == _sensorController.CalibrationSettings.TransformMode)
                {
                    _currentTranslatedMode = value;
                    OnSetMode(_localSettings, _currentTranslatedMode.Type);
                    OnTransformModeChanges(value.Type);
                    _canApplyChanges = false;

                    NotifyPropertyChanged("ShowApplyChangesMessage");
                }
                else
                {
                    _currentTranslatedMode = value;
                    OnSetMode(_localSettings, _currentTranslatedMode.Type);

                    if (!IsCalibrationMode(_currentTranslatedMode.Type)
                        && !IsCalibrationMode(_sensorController.CalibrationSettings.TransformMode))
                    {
                        _canApplyChanges = true;
                    }

                    OnTransformModeChanges(_currentTranslatedMode.Type);

                    NotifyPropertyChanged("CurrentTranlatedMode");
                    NotifyPropertyChanged("ShowApplyChangesMessage");
                    NotifyPropertyChanged("IsShowMessage");
                }

                if (AvailableDisplayUnitModes != null)
                {
                    this._displayUnitMode = AvailableDisplayUnitModes.FirstOrDefault(m => m.ModeType == value.Type);
                }
                ChangeModeInfoText(_currentTranslatedMode.Type);
                NotifyPropertyChanged("SelectedMode");
            }
        }

        /// <summary>
        /// Confirms a switch into a point mode, warning differently when feedback is not computed.
        /// OK applies the mode and, if feedback is not computed, starts editing slot 1. Cancel
        /// queues, on the dispatcher, a restore of the previous display and translated modes, so it
        /// runs after the current selection change finishes.
        /// </summary>
        private void ShowCalibrationAlertMessage(TransformModeType mode)
        {
            bool isFeedbackComputed = this._localSettings.Calibration_Feedback_Computed;
            TextKey message = TextKey.GUI_CAMERA_CALIBRATION_AFFECT_MESSAGE;
            if (isFeedbackComputed)
            {
                message = TextKey.GUI_CAMERA_CALIBRATION_AFFECT_MESSAGE;
            }
            else
            {
                message = TextKey.GUI_CAMERA_CALIBRATION_NOT_COMPUTED_MESSAGE;
            }
            AlertWindowViewModel awvm = new AlertWindowViewModel(false);
            awvm.Buttons.Clear();
            awvm.Buttons.Add(TextKey.GUI_BUTTON_OK, true);
            awvm.Buttons.Add(TextKey.GUI_BUTTON_CANCEL, null);
            awvm.Body.Add(message);
            awvm.HeaderText = TextKey.GUI_UNSAVED_CAMERA_CAL;
            
            object result = AlertWindowViewModel.Show(awvm);
            if (result is bool && (bool)result)
            {
                UnitsMode item = _TranslatedModes.FirstOrDefault(t => t.Type == mode);
                this.CurrentTranlatedMode = item;
                if (!isFeedbackComputed)
                {
                    EditCalibration(1);
                }
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new ThreadStart(() =>
                    {
                        UnitsMode oldMode = _TranslatedModes.FirstOrDefault(t => t.Type == this.OldDisplayUnitMode.ModeType);
                        Set(() => SelectedMode, ref _displayUnitMode, this.OldDisplayUnitMode);
                        this.CurrentTranlatedMode = oldMode;
                    }));
                return;
            }
        }


        public IList<UnitsType> Units
        {
            get { return _sensorController.AvailableCalibrationUnits; }
        }

        /// <summary>
        /// Null or the same entry is ignored. In Scaled mode with both values nonzero, the new unit
        /// goes into the local settings. Any accepted unit marks edits pending with the unit hint
        /// and updates the unit text key.
        /// </summary>
        public UnitsUnit CurrentTranslatedUnit
        {
            get
            {
                return _currentTranslatedUnit;
            }
            set
            {
                if (value == null || value == _currentTranslatedUnit)
                {
                    return;
                }

                _currentTranslatedUnit = value;
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0
                    && _currentTranslatedUnit != null && SelectedMode != null
                    && SelectedMode.ModeType == TransformModeType.Scaled)
                {
                    _localSettings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser,
                       _currentTranslatedUnit.Type);
                }

                _canApplyChanges = true;
                MessageTextKey = TextKey.GUI_TRANSFORMMODE_ApplyNoteUnit;

                if (_currentTranslatedUnit != null)
                {
                    _unitsTextKey = GetUnitsTextKey(_currentTranslatedUnit.Type);
                }

                NotifyPropertyChanged("IsShowMessage");
                NotifyPropertyChanged("CurrentTranslatedUnit");
                NotifyPropertyChanged("UnitsTextKey");
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
        }

        public TextKey UnitsTextKey { get { return _unitsTextKey; } }

        public float ValuePixels
        {
            get { return _scaledModeValuePixels; }
            // Example: 200 pixels with a user value of 10 calls SetScaledUnitsMode(200, 10, unit).
            // While either value is zero the local settings are left alone, but the edit is still
            // marked pending. A unit must be selected once both values are nonzero.
            set
            {
                if (value == _scaledModeValuePixels)
                {
                    return;
                }
                _scaledModeValuePixels = value;
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                {
                    _localSettings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser, CurrentTranslatedUnit.Type);
                }
                _canApplyChanges = true;
                MessageTextKey = TextKey.GUI_TRANSFORMMODE_ApplyNoteValue;

                NotifyPropertyChanged("IsShowMessage");
                NotifyPropertyChanged("ValuePixels");
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
        }

        public float ValueUser
        {
            get { return _scaledModeValueUser; }
            // Same rules as ValuePixels, applied to the user-unit side of the scale.
            set
            {
                if (value == _scaledModeValueUser)
                {
                    return;
                }
                _scaledModeValueUser = value;
                if (_scaledModeValuePixels != 0 && _scaledModeValueUser != 0)
                {
                    _localSettings.SetScaledUnitsMode(_scaledModeValuePixels, _scaledModeValueUser, CurrentTranslatedUnit.Type);
                }
                _canApplyChanges = true;
                MessageTextKey = TextKey.GUI_TRANSFORMMODE_ApplyNoteValue;
                NotifyPropertyChanged("ValueUser");
                NotifyPropertyChanged("ShowApplyChangesMessage");
            }
        }

        /// <summary>
        /// Only LocalSettings_PropertyChanged sets it, after the local settings change their
        /// multiplier. Each change re-evaluates the validation message and the apply command.
        /// </summary>
        public float Multiplier
        {
            get { return _scaledModeMultiplier; }
            private set
            {
                if (value == _scaledModeMultiplier)
                {
                    return;
                }
                _scaledModeMultiplier = value;
                NotifyPropertyChanged("Multiplier");
                NotifyPropertyChanged("MultiplierValidationMessage");
                ApplyChangesCommand.RaiseCanExecuteChanged();
            }
        }

        public virtual TextKey? MultiplierValidationMessage
        {
            get
            {
                // Valid from 0.001 to 10 inclusive. For example, 12 or 0.0005 yields the
                // invalid-multiplier key, 10 yields null.
                return (Multiplier > 10 || Multiplier < 0.001 ?
                    TextKey.GUI_TRANSFORMMODE_InvalidMultiplier : (TextKey?)null);
            }
        }

        public bool IsApplyButtonVisible
        {
            get
            {
                // True for None and Scaled, the modes applied with the Apply button; point modes
                // are sent by OnSetMode or the calibrate command.
                return !IsOnePointCalibration && !IsTwoPointCalibration
                    && !IsFourPointCalibration && !IsNinePointCalibration; 
            }
        }

        public bool IsScaledUnits
        {
            get { return _IsScaledUnits; }
            set { Set(() => IsScaledUnits, ref _IsScaledUnits, value); }
        }

        public bool IsOnePointCalibration
        {
            get { return _IsOnePointCalibration; }
            set { Set(() => IsOnePointCalibration, ref _IsOnePointCalibration, value); }
        }

        public bool IsTwoPointCalibration
        {
            get { return _IsTwoPointCalibration; }
            set { Set(() => IsTwoPointCalibration, ref _IsTwoPointCalibration, value); }
        }

        public bool IsFourPointCalibration
        {
            get { return _IsFourPointCalibration; }
            set { Set(() => IsFourPointCalibration, ref _IsFourPointCalibration, value); }
        }

        public bool IsNinePointCalibration
        {
            get { return _IsNinePointCalibration; }
            set { Set(() => IsNinePointCalibration, ref _IsNinePointCalibration, value); }
        }

        public bool IsShowMessage
        {
            get
            {
                // Same value as ShowApplyChangesMessage; both are notified where pending edits
                // change.
                return IsApplyButtonVisible && _canApplyChanges;
            }
        }

        public bool ShowApplyChangesMessage
        {
            get
            {
                return IsApplyButtonVisible && _canApplyChanges;
            }
        }

        public TextKey MessageTextKey
        {
            get { return _messaageTextKey; }
            set { Set(() => MessageTextKey, ref _messaageTextKey, value); }
        }

        /// <summary>
        /// Stores the user entered world coordinates.
        /// </summary>
        /// <returns></returns>
        private List<byte> GetCalibrationUserInput()
        {
            // Null when no grid is selected.
            return (SelectedCalibrationInstanceVM != null ) ? SelectedCalibrationInstanceVM.GetCalibrationUserInput() : null;
        }
        public IList<UnitsMode> TranslatedModes { get { return _TranslatedModes; } }
        public IList<UnitsUnit> TranslatedUnits { get { return _TranslatedUnits; } }
        public ObservableCollection<CalibrationRWCPointGridViewModel> CalibrationGridVMList
        {
            get
            {
                
                return _calibrationGridVMList;
            }
            set
            {
                Set(() => CalibrationGridVMList, ref _calibrationGridVMList, value);
            }
        }
        public CalibrationRWCPointGridViewModel SelectedCalibrationInstanceVM
        {
            get
            {
                return _selectedCalibrationInstanceVM;
            }
            set
            {
               Set(() =>SelectedCalibrationInstanceVM, ref _selectedCalibrationInstanceVM, value);
            }
        }
        public int SelectedCalibrationIndex
        {
            get
            {   
                return _selectedCalibrationIndex;
            }
            set
            {
                // Setting the current index does nothing. Other values go through
                // SetCalibrationInstance, which may ask the user first and only then stores the
                // index.
                if (_selectedCalibrationIndex != value)
                {
                    SetCalibrationInstance(value, _selectedCalibrationIndex);
                }
            }
        }

        public bool IsEmulator
        {
            get { return _sensorController.IsEmulator; }
        }

        #region ImagePoints

        /// <summary>
        /// Passes a display-precision change to the selected grid and the summary, skipping
        /// whichever is null.
        /// </summary>
        public void PrecisionChanged()
        {
            this.SelectedCalibrationInstanceVM?.PrecisionChanged();
            this.CalibrationSummaryVM?.PrecisionChanged();
        }

        #endregion ImagePoints

        #region Drop Down Combo Box

        /// <summary>
        /// Raised after a mode selection is handled, except when leaving a point mode is cancelled.
        /// </summary>
        public event EventHandler<TransformModeType> UnitModeChangeEvent;
        private void FireUnitModeChangeEvent()
        {
            var evt = UnitModeChangeEvent;
            if (evt != null)
            {
                evt(this, CurrentTranlatedMode.Type);
            }
        }

        /// <summary>
        /// Raised on every UpdateCalibrationState call with the state read at that moment.
        /// </summary>
        public event EventHandler<SensorCalibrationState> CalibrationChangeStateEvent;
        private void FireCalibrationChangeStateEvent()
        {
            var evt = CalibrationChangeStateEvent;
            if (evt != null)
            {
                evt(this, this.CalibrationState);
            }
        }

        /// <summary>
        /// Static and shared by every instance; each constructor rebuilds it.
        /// </summary>
        public static List<DisplayUnitMode> ModeList { get; set; }
        public UnitsMode TemporaryMode { get; set; }
        public DisplayUnitMode OldDisplayUnitMode { get; set; }
        /// <summary>
        /// Records the old selection and shows the new one at once. Entering a point mode goes
        /// through ShowCalibrationAlertMessage, whose cancel path restores later while this setter
        /// still fires the event and publishes. Leaving a point mode asks for confirmation. OK
        /// applies it and clears pending edits. Cancel queues a restore on the dispatcher and
        /// returns without firing or publishing. Other changes apply directly.
        /// </summary>
        public DisplayUnitMode SelectedMode
        {
            get
            {
                return _displayUnitMode;
            }
            set
            {
                this.OldDisplayUnitMode = _displayUnitMode;
                UnitsMode previousModeType = _TranslatedModes.FirstOrDefault(t => t.Type == _displayUnitMode.ModeType);
                UnitsMode temporaryMode = _TranslatedModes.FirstOrDefault(t => t.Type == value.ModeType);
                TemporaryMode = temporaryMode;

                Set(() => SelectedMode, ref _displayUnitMode, value);
                if (IsCalibrationMode(temporaryMode.Type))
                {
                    ShowCalibrationAlertMessage(temporaryMode.Type);
                }
                else
                {
                    if (IsCalibrationMode(previousModeType.Type))
                    {
                        AlertWindowViewModel awvm = new AlertWindowViewModel(false);
                        awvm.Buttons.Clear();
                        awvm.Buttons.Add(TextKey.GUI_BUTTON_OK, true);
                        awvm.Buttons.Add(TextKey.GUI_BUTTON_CANCEL, null);
                        awvm.Body.Add(TextKey.GUI_CAMERA_CONFIRM_LEAVE_CALIB_MESSAGE);
                        awvm.HeaderText = TextKey.GUI_UNSAVED_CAMERA_CAL;

                        object result = AlertWindowViewModel.Show(awvm);
                        if (result is bool && (bool)result)
                        {
                            CurrentTranlatedMode = temporaryMode;
                            _canApplyChanges = false;
                            NotifyPropertyChanged(() => ShowApplyChangesMessage);
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(
                                new ThreadStart(() =>
                                {
                                    Set(() => SelectedMode, ref _displayUnitMode, OldDisplayUnitMode);
                                    CurrentTranlatedMode = previousModeType;
                                }));
                            return;
                        }
                    }
                    else
                    {
                        CurrentTranlatedMode = temporaryMode;
                    }
                }
                FireUnitModeChangeEvent();

                this.NotifyInspectionCameraTool();
            }
        }

        /// <summary>
        /// None and Scaled get their own descriptions; every other mode shares the calibration
        /// tooltip.
        /// </summary>
        private void ChangeModeInfoText(TransformModeType type)
        {
            if (type == TransformModeType.None)
            {
                this.ModeInfoText = TextKey.GUI_CALIBRATION_DESC_UNCALIBRATED;
                
            }
            else if (type == TransformModeType.Scaled)
            {
                this.ModeInfoText = TextKey.GUI_CALIBRATION_DESC_SCALED;
                
            }
            else
            {
                this.ModeInfoText = TextKey.GUI_CALIBRATION_ToolTip;
            }
        }

        /// <summary>
        /// Five entries: None, Scaled, TwoPointLinear, FourPointLinear and NinePointLinear. Any
        /// other mode, including OnePointOffset, gets no display entry.
        /// </summary>
        private static void InitializeUnitComboBox()
        {
            ModeList = new List<DisplayUnitMode>();

            ModeList.Add(new DisplayUnitMode { ModeType = TransformModeType.None, ModeName = ConvertTextKey(TextKey.GUI_TRANSFORMMODE_NONE) });
            ModeList.Add(new DisplayUnitMode { ModeType = TransformModeType.Scaled, ModeName = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_SCALED),
                Description = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_SCALED_DESCRIPTION),
                ImageUri = "/Vision_Manager;component/Images/Scaling.bmp"});
            ModeList.Add(new DisplayUnitMode { ModeType = TransformModeType.TwoPointLinear, ModeName = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_ONEPOINTOFFSET), 
                Description = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_ONEPOINT_DESCRIPTION),
                ImageUri = "/Vision_Manager;component/Images/RealworldMapping.bmp" });
            ModeList.Add(new DisplayUnitMode { ModeType = TransformModeType.FourPointLinear, ModeName = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_FOURPOINTLINEAR),
                Description = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_FOURPOINT_DESCRIPTION), 
                ImageUri = "/Vision_Manager;component/Images/PerspectiveCorrection.bmp" });
            ModeList.Add(new DisplayUnitMode { ModeType = TransformModeType.NinePointLinear, ModeName = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_NINEPOINTLINEAR), 
                Description = ConvertTextKey(TextKey.GUI_UNITMODE_TRANSFORMMODE_NINEPOINT_DESCRIPTION),
                ImageUri = "/Vision_Manager;component/Images/PerspectiveLensCorrection.bmp" });
        }
        /// <summary>
        /// Builds ModeList on first use; returns null for a mode that has no entry.
        /// </summary>
        public static DisplayUnitMode GetDisplayUnitMode(TransformModeType mode)
        {
            if (ModeList == null)
            {
                InitializeUnitComboBox();
            }

            return ModeList.FirstOrDefault(m => m.ModeType == mode);
        }
        private List<DisplayUnitMode> _availableDisplayUnitMode;
        /// <summary>
        /// Combo-box items: the controller's available modes that have a display entry, in the
        /// controller's order.
        /// </summary>
        public List<DisplayUnitMode> AvailableDisplayUnitModes { 
            get {
                return _availableDisplayUnitMode;
            }
            set
            {
                Set(() => AvailableDisplayUnitModes, ref _availableDisplayUnitMode, value);
            }
        }


        #endregion Drop Down Combo Box
    }
}
