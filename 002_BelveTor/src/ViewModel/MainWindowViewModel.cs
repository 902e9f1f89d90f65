using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Enums;
using BelveTor.Events;
using BelveTor.InspectionLog.ViewModel;
using BelveTor.InspectionManagement.ViewModel;
using BelveTor.Languages;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.SensorScreen.ViewModel;
using BelveTor.Services;
using BelveTor.SystemSettings.ViewModel;
using BelveTor.View;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// The main window's model: the home screen; the screens of the connected sensor, built when
    /// its session runs and dropped when it is disconnected; the page shown and the window's
    /// modes.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly IEventAggregator _aggregator;
        private SensorContext _sensorContext;

        public MainWindowViewModel(IEventAggregator aggregator)
        {
            _aggregator = aggregator;
            HomeScreenVM = new HomeScreenViewModel(aggregator, this);
            aggregator.GetEvent<RequestTabEvent>().Subscribe(page => MainTabPageID = (int)page);
            aggregator.GetEvent<ConnectSensorEvent>().Subscribe(descriptor => Invoke(OpenSensorScreens));
            aggregator.GetEvent<DisconnectSensorEvent>().Subscribe(descriptor => Invoke(CloseSensorScreens));
        }

        /// <summary>
        /// Raised when the program is to end (the window closes itself on it).
        /// </summary>
        public event EventHandler RequestClose;

        public HomeScreenViewModel HomeScreenVM { get; private set; }

        public VESessionService SensorSession
        {
            get { return ApplicationService.Instance.VESensorSessionService; }
        }

        private SensorScreenViewModel _sensorScreenVM;
        public SensorScreenViewModel SensorScreenVM
        {
            get { return _sensorScreenVM; }
            private set { Set(() => SensorScreenVM, ref _sensorScreenVM, value); }
        }

        private SystemSettingsViewModel _systemSettingsVM;
        public SystemSettingsViewModel SystemSettingsVM
        {
            get { return _systemSettingsVM; }
            private set { Set(() => SystemSettingsVM, ref _systemSettingsVM, value); }
        }

        private InspectionManagementViewModel _inspectionManagementVM;
        public InspectionManagementViewModel InspectionManagementVM
        {
            get { return _inspectionManagementVM; }
            private set { Set(() => InspectionManagementVM, ref _inspectionManagementVM, value); }
        }

        private FilmstripViewModel _filmstripVM;
        public FilmstripViewModel FilmstripVM
        {
            get { return _filmstripVM; }
            private set { Set(() => FilmstripVM, ref _filmstripVM, value); }
        }

        /// <summary>
        /// The index of the page shown; the window sets it when the user picks a page, and a
        /// RequestTabEvent sets it to show one.
        /// </summary>
        private int _mainTabPageID;
        public int MainTabPageID
        {
            get { return _mainTabPageID; }
            set
            {
                Set(() => MainTabPageID, ref _mainTabPageID, value);
                SystemSettingsVM?.NotifyMainTabChange(value);
            }
        }

        private bool _isFullScreenMode;
        public bool IsFullScreenMode
        {
            get { return _isFullScreenMode; }
            set { Set(() => IsFullScreenMode, ref _isFullScreenMode, value); }
        }

        private Visibility _maximizedImageAreaVisibility = Visibility.Collapsed;
        public Visibility MaximizedImageAreaVisibility
        {
            get { return _maximizedImageAreaVisibility; }
            set { Set(() => MaximizedImageAreaVisibility, ref _maximizedImageAreaVisibility, value); }
        }

        private bool _autoProductChange;
        public bool AutoProductChange
        {
            get { return _autoProductChange; }
            set { Set(() => AutoProductChange, ref _autoProductChange, value); }
        }

        /// <summary>
        /// Set while a firmware update runs; connecting and editing sensors wait for it.
        /// </summary>
        private bool _showProgressMeter;
        public bool ShowProgressMeter
        {
            get { return _showProgressMeter; }
            set { Set(() => ShowProgressMeter, ref _showProgressMeter, value); }
        }

        public UserProfileEnabledOn UserProfileEnabledOn
        {
            get { return UserProfileEnabledOn.Current; }
        }

        /// <summary>
        /// Builds the connected sensor's screens on the running session.
        /// </summary>
        private void OpenSensorScreens()
        {
            var session = ApplicationService.Instance.VESensorSessionService;
            var context = new SensorContext(session);
            SensorScreenVM = new SensorScreenViewModel(context);
            SystemSettingsVM = new SystemSettingsViewModel(context, session, _aggregator, context.EventAggregator, this);
            InspectionManagementVM = new InspectionManagementViewModel(context);
            FilmstripVM = new FilmstripViewModel(context.EventAggregator) { CaptureService = session.InspectionLogsCaptureService };
            _sensorContext = context;
            context.PublishInspectionLoads();
        }

        /// <summary>
        /// Ends the session and drops the sensor's screens; the home page is shown.
        /// </summary>
        private void CloseSensorScreens()
        {
            ApplicationService.Instance.StopService();
            _sensorContext?.StopPublishingInspectionLoads();
            _sensorContext = null;
            SensorScreenVM?.Dispose();
            SensorScreenVM = null;
            SystemSettingsVM?.Dispose();
            SystemSettingsVM = null;
            InspectionManagementVM?.Dispose();
            InspectionManagementVM = null;
            FilmstripVM?.Dispose();
            FilmstripVM = null;
            IsFullScreenMode = false;
            MainTabPageID = (int)GlobalEnums.MainTabPageID.HOME_PAGE_ID;
        }

        private DelegateCommand _closeCommand;
        /// <summary>
        /// Ends the program once whatever would be lost by closing (see CloseInterruptManager)
        /// has been confirmed.
        /// </summary>
        public DelegateCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new DelegateCommand(() =>
                {
                    var warnings = CloseInterruptManager.ApplicationInstance.QueryWarnings();
                    Action close = () => RequestClose?.Invoke(this, EventArgs.Empty);
                    if (warnings.Count == 0)
                        close();
                    else
                        CloseInterruptDialogShow(warnings, close);
                }));
            }
        }

        /// <summary>
        /// Tells the user what closing now would lose. When every warning lets the user go on and
        /// the user does, each warning's own action runs, then onContinue.
        /// </summary>
        public static void CloseInterruptDialogShow(List<CloseWarning> warnings, Action onContinue)
        {
            var alert = new AlertWindowViewModel(false);
            foreach (CloseWarning warning in warnings)
                alert.Body.Add(warning.Message);
            if (warnings.All(w => w.AllowContinue))
            {
                alert.Buttons = new Dictionary<TextKey, object>
                {
                    { TextKey.ChangesNotAppliedContinueButton, true },
                    { TextKey.Button_Cancel, null },
                };
            }
            if (!Equals(AlertWindowViewModel.Show(alert), true))
                return;
            foreach (CloseWarning warning in warnings)
                warning.ContinueAction?.Invoke();
            onContinue();
        }

        private DelegateCommand<BaseSensorDescriptor> _firmwareUpdateCommand;
        /// <summary>
        /// Connects to the sensor for a firmware update: once the user is logged in,
        /// PerformFirmwareUpdate runs.
        /// </summary>
        public DelegateCommand<BaseSensorDescriptor> FirmwareUpdateCommand
        {
            get
            {
                return _firmwareUpdateCommand ?? (_firmwareUpdateCommand = new DelegateCommand<BaseSensorDescriptor>(descriptor =>
                {
                    descriptor.RequestId = StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE;
                    ApplicationService.Instance.StartService(descriptor);
                }, param => !ShowProgressMeter));
            }
        }

        /// <summary>
        /// Asks for the firmware file, then sends it to the sensor; the sensor's verdict on it is
        /// confirmed by the user first (FirmwareConfirmWindowViewModel).
        /// </summary>
        public void PerformFirmwareUpdate(BaseSensorDescriptor descriptor)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Firmware files|*.bin|All Files|*.*" };
            if (dialog.ShowDialog() != true)
                return;
            var service = new SensorFWUpdateService((BelveTor.Model.SensorDescriptor)descriptor, new System.IO.FileInfo(dialog.FileName));
            ShowProgressMeter = true;
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    service.Update(verdict =>
                    {
                        var confirm = new FirmwareConfirmWindowViewModel(service, verdict);
                        FirmwareConfirmWindowViewModel.Show(confirm);
                        return confirm.ContinueOk;
                    });
                }
                finally
                {
                    Invoke(() => ShowProgressMeter = false);
                }
            });
        }

        /// <summary>
        /// The emulator program started for the sensor connected to, if any.
        /// </summary>
        public static Process VE_EmulatorProcess { get; set; }

        /// <summary>
        /// An emulator reached only through its maintenance channel (for a backup or restore), and
        /// its program when one was started for it.
        /// </summary>
        public class EmulatorLiteInfo
        {
            public EmulatorLiteInfo(EmulatorDescriptor descriptor)
            {
                Descriptor = descriptor;
            }

            public EmulatorDescriptor Descriptor { get; private set; }

            public MaintenanceService Service { get; set; }

            public Process EmulatorProcess { get; set; }

            public void KillEmulatorProcess()
            {
                if (!EmulatorProcess.HasExited)
                    EmulatorProcess.Kill();
                EmulatorProcess = null;
            }
        }

        private DelegateCommand<EmulatorLiteInfo> _emulatorStartLiteCommand;
        /// <summary>
        /// Opens the maintenance channel to the emulator (running on this computer) and waits for
        /// it to connect; Service stays null when it does not.
        /// </summary>
        public DelegateCommand<EmulatorLiteInfo> EmulatorStartLiteCommand
        {
            get
            {
                return _emulatorStartLiteCommand ?? (_emulatorStartLiteCommand = new DelegateCommand<EmulatorLiteInfo>(info =>
                {
                    var service = new MaintenanceService();
                    service.StartService(info.Descriptor);
                    if (System.Threading.SpinWait.SpinUntil(() => service.ServiceState == ServiceStateType.Available,
                            BelveTor.Model.SensorPortConstants.CONNECT_TIMED_OUT_MSEC))
                        info.Service = service;
                    else
                        service.StopService();
                }));
            }
        }

        /// <summary>
        /// Shows the help screen.
        /// </summary>
        public void OpenHelp()
        {
            new HelpView { DataContext = new HelpViewModel(), Owner = Application.Current.MainWindow }.Show();
        }

        /// <summary>
        /// Writes every error code, with its number, to ErrorCodes.xml in the working folder.
        /// </summary>
        public static void DumpXMLErrorCodesFile()
        {
            new XElement("ErrorCodes",
                Enum.GetValues(typeof(ErrorCodeType)).Cast<ErrorCodeType>()
                    .Select(code => new XElement("ErrorCode", new XAttribute("id", (int)code), code.ToString())))
                .Save("ErrorCodes.xml");
        }

        protected override void OnDispose()
        {
            SensorScreenVM?.Dispose();
            SystemSettingsVM?.Dispose();
            InspectionManagementVM?.Dispose();
            FilmstripVM?.Dispose();
            HomeScreenVM.Dispose();
            base.OnDispose();
        }
    }
}
