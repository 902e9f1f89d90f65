/*
 * Builds the system-settings screen from child view models and decides which parts appear. The
 * constructor reads the controller's feature flags once and creates the always-present children.
 * It creates the serial, data-export, user-profile, input-string and precision children only when
 * their flag is set, and wires events from the calibration and precision children. Tab selection,
 * main-page changes, inspection changes and calibration state all feed two derived flags that
 * choose which selection combobox is shown. Reboot and reset ask for confirmation and send the
 * user home. After the sensor call completes, a 200 ms dispatcher timer shows a self-closing
 * notice, disconnects and disposes this view model.
 */
using Microsoft.Practices.Prism.PubSubEvents;
using Ookii.Dialogs.Wpf;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using BelveTor.Enums;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Common.DeviceStatus;
using BelveTor.Model.Values;
using BelveTor.Services;
using BelveTor.SystemDebugLog;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.SystemSettings.ViewModel
{
    public class SystemSettingsViewModel : ViewModelBase
    {

        #region Private Memebers

        /// <summary>
        /// Supplies the image-export, data-export and input-string children and, after a reboot or
        /// reset, the sensor descriptor.
        /// </summary>
        private SensorContext _sensorContext = null;
        private ISensorController _sensorController = null;
        private IEventAggregator _aggregator = null;
        private int _selectedTabIndex;
        private int _selectedCalibrationTabIndex;
        private readonly MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// True while the calibration child reports any state other than IDLE_MODE; it hides both
        /// selection comboboxes.
        /// </summary>
        private bool _isSensorInEditCalMode;

        #endregion

        #region Public Properites

        public DiscreetIOViewModel DiscreetIO
        {
            get;
            private set;
        }

        public ImageExportViewModel ImageExport
        {
            get;
            private set;
        }

        public LiveViewModel SystemDebugLogLive
        {
            get;
            private set;
        }

        public ExportedViewModel SystemDebugLogExported
        {
            get;
            private set;
        }
        public SensorInformationViewModel SensorInformation
        {
            get;
            private set;
        }

        public IndustrialProtocolsViewModel IndustrialProtocols
        {
            get;
            private set;
        }

        public SerialSettingsViewModel SerialSettings
        {
            get;
            private set;
        }

        public DataExportViewModel DataExport
        {
            get;
            private set;
        }

        public CalibrationViewModel ScaledUnits
        {
            get;
            private set;
        }

        public PrecisionViewModel PrecisionVM
        {
            get;
            private set;
        }

        public UserProfilesTabViewModel UserProfilesTabVM
        {
            get;
            private set;
        }

        public InputStringViewModel InputStringVM
        {
            get;
            private set;
        }

        public bool SupportsFeatureImageExportImageType
        {
            get;
            private set;
        }

        /// <summary>
        /// These visibility getters translate flags that are set only in the constructor, so they
        /// raise no change notices and stay fixed for the object's lifetime.
        /// </summary>
        public Visibility ImageExportImageTypeSettingsVisibility
        {
            get
            {
                if (SupportsFeatureImageExportImageType)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool SupportsFeatureFTP
        {
            get;
            private set;
        }

        public Visibility FTPSettingsVisibility
        {
            get
            {
                if(SupportsFeatureFTP)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool SupportsFeatureDataExport
        {
            get;
            private set;
        }

        public Visibility DataExportVisibility
        {
            get
            {
                if(SupportsFeatureDataExport)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool SupportsFeatureSerialPort
        {
            get;
            private set;
        }

        public Visibility SerialPortVisibility
        {
            get
            {
                if (SupportsFeatureSerialPort)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool SupportsFeatureUserProfiles
        {
            get;
            private set;
        }

        public Visibility UserProfilesVisibility
        {
            get
            {
                if(SupportsFeatureUserProfiles)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool SupportsFeaturePrecision
        {
            get;
            private set;
        }

        public Visibility PrecisionVisibility
        {
            get
            {
                if(SupportsFeaturePrecision)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool SupportsFeatureInputString
        {
            get;
            private set;
        }

        public Visibility InputStringVisibility
        {
            get
            {
                return SupportsFeatureInputString ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Chooses the reset explanation text: the user-profile wording when that feature is
        /// supported, otherwise the no-profile wording.
        /// </summary>
        public TextKey ResetButtonExplanationProperty
        {
            get
            {
                TextKey key = TextKey.SYS_SETT_GEN_RESET_EXPLANATION_USER_PROFILE;

                if(!SupportsFeatureUserProfiles)
                {
                    key = TextKey.SYS_SETT_GEN_RESET_EXPLANATION_NO_USER_PROFILE;
                }

                return key;
            }
        }

        #endregion

        #region Constructors

        #region Member Data
        /// <summary>
        /// Shared by reboot and reset. Its Tick handler is attached when a sensor call completes
        /// and detached again on its first tick.
        /// </summary>
        DispatcherTimer _RebootSensorCompletionTimer = new DispatcherTimer();
        #endregion

        public SystemSettingsViewModel(SensorContext sensorContext, ISensorController sensorController, IEventAggregator aggregator, IEventAggregator aggregatorContext, MainWindowViewModel mwvm) : base()
        {
            _sensorContext = sensorContext;
            _sensorController = sensorController;
            _aggregator = aggregator;
            _mainWindowViewModel = mwvm;

            SupportsFeatureDataExport = _sensorController.FeatureFlags.SupportsFeatureDataExport;

            SupportsFeatureSerialPort = _sensorController.FeatureFlags.SupportsFeatureSerialPort;

            SupportsFeatureFTP = _sensorController.FeatureFlags.SupportsFeatureFTP;

            SupportsFeatureUserProfiles = _sensorController.FeatureFlags.SupportsFeatureUserProfiles;

            SupportsFeaturePrecision = _sensorController.FeatureFlags.SupportsNumDecimalDigitsPrecision;

            SupportsFeatureInputString = _sensorController.FeatureFlags.SupportsFeatureInputString;

            SupportsFeatureImageExportImageType = _sensorController.FeatureFlags.SupportsFeatureImageExportImageType;

            // These children are built whatever the flags say. Those created below depend on a
            // flag, so their properties stay null when the feature is off.
            DiscreetIO = new DiscreetIOViewModel(sensorController);

            ImageExport = new ImageExportViewModel(sensorContext);

            SystemDebugLogLive = new LiveViewModel(sensorController);

            SystemDebugLogExported = new ExportedViewModel();

            SensorInformation = new SensorInformationViewModel(sensorController, _aggregator);

            IndustrialProtocols = new IndustrialProtocolsViewModel(sensorController, aggregatorContext);

            if (SupportsFeatureSerialPort)
            {
                SerialSettings = new SerialSettingsViewModel(sensorController);
            }

            if (SupportsFeatureDataExport)
            {
                DataExport = new DataExportViewModel(sensorContext, aggregatorContext);
            }

            if (SupportsFeatureUserProfiles)
            {
                UserProfilesTabVM = new UserProfilesTabViewModel(sensorController);
            }

            if (SupportsFeatureInputString)
            {
                InputStringVM = new InputStringViewModel(sensorContext, aggregatorContext);
            }
            // The calibration child is always created, and its two events drive the combobox
            // flags.
            ScaledUnits = new CalibrationViewModel(sensorContext, sensorController, _mainWindowViewModel);
            ScaledUnits.CalibrationChangeStateEvent += ScaledUnits_CalibrationChangeStateEvent;
            ScaledUnits.UnitModeChangeEvent += ScaledUnits_UnitModeChangeEvent;

            if (SupportsFeaturePrecision)
            {
                // The precision child receives this view model as well as the controller; its
                // PrecisionChanged event is forwarded to the calibration child.
                PrecisionVM = new PrecisionViewModel(sensorController, this);
                PrecisionVM.PrecisionChanged += PrecisionVM_PrecisionChanged;
            }

            SupportsFeatureDataExport = _sensorController.FeatureFlags.SupportsFeatureDataExport;

            // Other parts of the app switch the settings tab by publishing this event; each page
            // ID's numeric value is used directly as the tab index.
            _aggregator.GetEvent<SystemSettingsTabEvent>().Subscribe((GlobalEnums.SystemSettingsPageID tabid) => 
            {
                SelectedTabIndex = (int)tabid;
                this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
            });
        }

        private void PrecisionVM_PrecisionChanged(object sender, EventArgs e)
        {
            // Forwards precision changes to the calibration child.
            ScaledUnits.PrecisionChanged();
        }

        private void ScaledUnits_UnitModeChangeEvent(object sender, TransformModeType e)
        {
            this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
        }

        /// <summary>
        /// Any state other than IDLE_MODE counts as editing. It forces the first calibration tab
        /// and publishes requests that bring up the system-settings page and its scaled-units tab,
        /// so the user lands on the calibration being edited.
        /// </summary>
        private void ScaledUnits_CalibrationChangeStateEvent(object sender, SensorCalibrationState e)
        {
            if (e == SensorCalibrationState.IDLE_MODE)
            {
                IsSensorInEditCalMode = false;
            }
            else
            {
                IsSensorInEditCalMode = true;
                SelectedCalibrationTabIndex = 0;
                _aggregator.GetEvent<RequestTabEvent>().Publish(GlobalEnums.MainTabPageID.SYSTEM_SETTINGS_PAGE_ID);
                _aggregator.GetEvent<SystemSettingsTabEvent>().Publish(GlobalEnums.SystemSettingsPageID.SCALED_UNITS);
            }
            this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
            this.NotifyPropertyChanged(() => ShowInspectionSelectionCombobox);
        }

        public bool IsSensorInEditCalMode
        {
            get
            {
                return _isSensorInEditCalMode;
            }
            set
            { 
                Set(() => IsSensorInEditCalMode, ref _isSensorInEditCalMode, value);
            }
        }

        /// <summary>
        /// When precision is not supported, the getter returns 0 whatever was stored, so the index
        /// check in ShowCalibrationSelectionCombobox passes as long as the other conditions hold.
        /// </summary>
        public int SelectedCalibrationTabIndex
        {
            get
            {
                if (SupportsFeaturePrecision)
                {
                    return _selectedCalibrationTabIndex;
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                Set(() => SelectedCalibrationTabIndex, ref _selectedCalibrationTabIndex, value);
                this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
                this.NotifyPropertyChanged(() => ShowInspectionSelectionCombobox);
            }
        }
        /// <summary>
        /// Both index setters raise the combobox notices themselves, because the two flags are
        /// computed rather than stored.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }

            set
            {
                Set(() => SelectedTabIndex, ref _selectedTabIndex, value);
                this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
                this.NotifyPropertyChanged(() => ShowInspectionSelectionCombobox);
            }
        }

        /// <summary>
        /// True only on the settings page with settings tab 5 and the first calibration tab selected, for
        /// a four-point calibration that is not being edited. The combobox therefore appears only
        /// while the user is viewing that calibration.
        /// </summary>
        public bool ShowCalibrationSelectionCombobox
        {
            get
            {
                return (ScaledUnits.IsFourPointCalibration && (MainPageId == (int)GlobalEnums.MainTabPageID.SYSTEM_SETTINGS_PAGE_ID) && (SelectedTabIndex == 5) && (SelectedCalibrationTabIndex == 0) && !IsSensorInEditCalMode);
            }
        }

        /// <summary>
        /// True whenever the calibration combobox is hidden and no calibration is being edited. The
        /// two comboboxes are therefore never shown together, and both are hidden during editing.
        /// </summary>
        public bool ShowInspectionSelectionCombobox
        {
            get
            {
                return (!ShowCalibrationSelectionCombobox && !IsSensorInEditCalMode);
            }
        }

        /// <summary>
        /// Setting this directly raises no notices; NotifyMainTabChange sets it and refreshes both
        /// flags.
        /// </summary>
        public int MainPageId
    {
            get; set;
        }

        /// <summary>
        /// Takes the main tab index; the calibration combobox can show only when this equals the
        /// system-settings page ID.
        /// </summary>
        public void NotifyMainTabChange(int tabid)
        {
            MainPageId = tabid;
            this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
            this.NotifyPropertyChanged(() => ShowInspectionSelectionCombobox);
        }

        /// <summary>
        /// Re-evaluates the two flags, then tells the calibration child about the inspection
        /// change.
        /// </summary>
        public void NotifyInspectionChange()
        {
            this.NotifyPropertyChanged(() => ShowCalibrationSelectionCombobox);
            this.NotifyPropertyChanged(() => ShowInspectionSelectionCombobox);
            ScaledUnits.NotifyInspectionCameraTool();
        }
        /// <summary>
        /// A new command object is built on each read. It can execute only on a real sensor, never
        /// on the emulator.
        /// </summary>
        public DelegateCommand RebootCommand
        {
            get
            {
                return new DelegateCommand((param) =>
                {
                    RebootSensor();
                }, (param) =>
                {
                    return !_sensorController.IsEmulator;
                });
            }
        }

        /// <summary>
        /// No can-execute predicate is supplied here, unlike RebootCommand.
        /// </summary>
        public DelegateCommand ResetCommand
        {
            get
            {
                return new DelegateCommand((param) =>
                {
                    ResetSensor();
                });
            }
        }

        public bool IsEmulator
        {
            get
            {
                return _sensorController.IsEmulator;
            }
        }

        /// <summary>
        /// Reboot and reset share this flow and differ only in the message text and the session
        /// call.
        /// </summary>
        private void RebootSensor()
        {
            AlertWindowViewModel alert = new AlertWindowViewModel(false)
            {
                HeaderText = TextKey.SYS_SETT_REBOOT_NOTIFY_TITLE,
                Body = { TextKey.SYS_SETT_REBOOT_NOTIFY_MSG }
            };
            // Swaps the NO button for YES mapped to OK and CANCEL mapped to Cancel; only OK
            // continues.
            alert.Buttons.Remove(TextKey.SYS_SETT_REBOOT_NOTIFY_NO);
            alert.Buttons.Add(TextKey.SYS_SETT_REBOOT_NOTIFY_YES, MessageBoxResult.OK);
            alert.Buttons.Add(TextKey.SYS_SETT_REBOOT_NOTIFY_CANCEL, MessageBoxResult.Cancel);

            var result = AlertWindowViewModel.Show(alert);
            // A null or non-MessageBoxResult return counts as Cancel. Nothing happens either if
            // the session service is missing.
            if ((((result as MessageBoxResult?) ?? MessageBoxResult.Cancel) == MessageBoxResult.OK) && (ApplicationService.Instance.VESensorSessionService != null))
            {
                // The home page is requested before the sensor call, so the user leaves the
                // settings screen first.
                _aggregator.GetEvent<RequestTabEvent>().Publish(GlobalEnums.MainTabPageID.HOME_PAGE_ID);

                // The completion callback only starts the 200 ms timer; the follow-up work runs on
                // the timer's Tick.
                ApplicationService.Instance.VESensorSessionService.RebootSensor(() =>
                {
                    _RebootSensorCompletionTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                    _RebootSensorCompletionTimer.Tick += OnRebootSensorCompletionTimerTick;
                    _RebootSensorCompletionTimer.Start();
                });
            }
        }

        private void ResetSensor()
        {
            AlertWindowViewModel alert = new AlertWindowViewModel(false)
            {
                HeaderText = TextKey.SYS_SETT_REBOOT_NOTIFY_TITLE,
                Body = { TextKey.SYS_SETT_RESET_NOTIFY_MSG }
            };
            alert.Buttons.Remove(TextKey.SYS_SETT_REBOOT_NOTIFY_NO);
            alert.Buttons.Add(TextKey.SYS_SETT_REBOOT_NOTIFY_YES, MessageBoxResult.OK);
            alert.Buttons.Add(TextKey.SYS_SETT_REBOOT_NOTIFY_CANCEL, MessageBoxResult.Cancel);

            var result = AlertWindowViewModel.Show(alert);
            if ((((result as MessageBoxResult?) ?? MessageBoxResult.Cancel) == MessageBoxResult.OK) && (ApplicationService.Instance.VESensorSessionService != null))
            {
                _aggregator.GetEvent<RequestTabEvent>().Publish(GlobalEnums.MainTabPageID.HOME_PAGE_ID);

                ApplicationService.Instance.VESensorSessionService.ConfigurationReset(() =>
                {
                    _RebootSensorCompletionTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                    _RebootSensorCompletionTimer.Tick += OnRebootSensorCompletionTimerTick;
                    _RebootSensorCompletionTimer.Start();
                });
            }
        }

        /// <summary>
        /// The timer is stopped and this handler detached first, so one completion produces one run
        /// of this method.
        /// </summary>
        private void OnRebootSensorCompletionTimerTick(object sender, EventArgs e)
        {
            System.Threading.Timer timer = null;
            BelveTor.ViewModel.AlertWindowViewModel alertVm = null;

            _RebootSensorCompletionTimer.Stop();
            _RebootSensorCompletionTimer.Tick -= OnRebootSensorCompletionTimerTick;

            alertVm = new AlertWindowViewModel(false);
            alertVm.HeaderText = TextKey.SYS_SETT_REBOOT_COMPLETE_SUCCESS_TITLE;
            alertVm.Body.Add(TextKey.SYS_SETT_REBOOT_COMPLETE_SUCCESS_MSG);

            // The as-cast yields null for any other descriptor type, and the shutdown latch is
            // then skipped.
            var sd = _sensorContext.InspectionNotifier.Sensor.Descriptor as SensorDescriptor;

            if (sd != null)
                sd.LatchShutdown();

            // Tells the rest of the app to disconnect the sensor; the event carries no payload.
            _aggregator.GetEvent<DisconnectSensorEvent>().Publish(null);

            //Make sure the modal window goes away on its own so the user isn't stuck forever
            timer = new System.Threading.Timer((o) =>
            {
                // The callback fires once, after 15000 ms (the period is Timeout.Infinite), on a
                // thread-pool thread. It closes the alert with Cancel and disposes its own timer,
                // which was assigned long before it runs.
                if(alertVm != null)
                    alertVm.CloseWindow(MessageBoxResult.Cancel);

                if(timer != null)
                    timer.Dispose();

            }, null, 15000, Timeout.Infinite);

            // Dispose below runs only after Show returns, whether the user closed the alert or the
            // 15 second callback did.
            AlertWindowViewModel.Show(alertVm);

            Dispose();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Disposes the children first, then the base view model.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);

            base.Dispose();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Each child is checked for null because several are created only when their feature flag
        /// is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ImageExport != null)
                {
                    ImageExport.Dispose();

                    ImageExport = null;
                }

                if (_RebootSensorCompletionTimer != null)
                {
                    _RebootSensorCompletionTimer.Stop();
                    // Stopping and detaching here keeps a pending reboot tick from calling back
                    // into this disposed object.
                    _RebootSensorCompletionTimer.Tick -= OnRebootSensorCompletionTimerTick;
                }
                if (DataExport != null)
                {
                    // The data-export child's binary stream viewer is disposed before the child
                    // itself.
                    DataExport.BinaryStreamViewerVM.Dispose();
                    DataExport.Dispose();
                }

                if (ScaledUnits != null)
                {
                    // Handlers are removed before disposal, so the calibration child no longer
                    // holds delegates pointing back to this view model.
                    ScaledUnits.CalibrationChangeStateEvent -= ScaledUnits_CalibrationChangeStateEvent;
                    ScaledUnits.UnitModeChangeEvent -= ScaledUnits_UnitModeChangeEvent;
                    ScaledUnits.Dispose();
                }

                if (DiscreetIO != null)
                {
                    DiscreetIO.Dispose();

                    DiscreetIO = null;
                }

                if (SystemDebugLogLive != null)
                {
                    SystemDebugLogLive.Dispose();

                    SystemDebugLogLive = null;
                }

                if (SystemDebugLogExported != null)
                {
                    SystemDebugLogExported.Dispose();

                    SystemDebugLogExported = null;
                }

                if (SensorInformation != null)
                {
                    SensorInformation.Dispose();

                    SensorInformation = null;
                }
                if (IndustrialProtocols != null)
                {
                    IndustrialProtocols.Dispose();

                    IndustrialProtocols = null;
                }
            }
        }

        #endregion
    }
}
