/*
 * Shows a live, filterable list of the sensor's system debug log events, mirrors the service's
 * uptime and hour count into a SystemTimeViewModel, and offers export and clear commands. The
 * constructor takes a dispatched copy of the service's events and builds a filtered view over it,
 * using FilterViewModel.FilterIncludesEvent as the predicate. Filter changes reapply that
 * predicate, while toggling the debug info or error checkboxes pushes the new setting to the
 * sensor. Export writes the full event set in binary form, or only the filtered events as CSV when
 * Control is held. ClearLog disables the clear command until the service raises LogCleared.
 */
using System;
using System.Collections.Generic;
using BelveTor.Services.SystemDebugLog;
using BelveTor.Services;
using BelveTor.Model.SystemDebugLog;
using System.IO;
using BelveTor.ViewModel;
using System.ComponentModel;
using BelveTor.Common.Collections;
using Microsoft.Win32;
using BelveTor.Common.WeakEvents;
using BelveTor.Languages;
using BelveTor.Converters;
using System.Windows.Input;
using System.Windows;
using BelveTor.Model;

namespace BelveTor.SystemDebugLog
{
    public class LiveViewModel : ViewModelBase
    {
        private const string LOG_FILE_PATTERN = "*.slg";
        /// <summary>
        /// Every event copied from the service; the binary export writes this set regardless of the
        /// filter.
        /// </summary>
        DispatchedBulkObservableCollection<LogEvent> _AllEvents;
        /// <summary>
        /// Subset of _AllEvents passing the filter predicate; Events and the CSV export read from
        /// it.
        /// </summary>
        FilteredBulkObservableCollection<LogEvent> _Events;
        public ICollection<LogEvent> Events { get { return _Events; } }

        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand ClearSystemErrorCommand { get; private set; }
        public SystemTimeViewModel SystemTimeViewModel { get; private set; }

        ISensorController _sensorController;
        SystemDebugLogService _service;

        public FilterViewModel FilterViewModel { get; private set; }

        [Obsolete("Only to be used with the WPF designer.")]
        public LiveViewModel()
        {
        }

        public LiveViewModel(ISensorController sensorController)
        {
            _sensorController = sensorController;
            _service = ApplicationService.Instance.VESensorSessionService.SystemDebugLogService;
            SystemTimeViewModel = new SystemTimeViewModel(sensorController.IsEmulator);
            FilterViewModel = new FilterViewModel();
            // Checkboxes start from the sensor's current settings; the PropertyChanged handler is
            // attached only afterwards, so these assignments push nothing back to the sensor.
            FilterViewModel.DebugInfoIsChecked = _sensorController.EnableDebugInfoLogsValue.ActualValue;
            FilterViewModel.DebugErrorIsChecked = _sensorController.EnableDebugErrorLogsValue.ActualValue;
            FilterViewModel.PropertyChanged += FilterViewModel_PropertyChanged;
            // Copy all events to be shown:
            _AllEvents = _service.GetEventsDispatchedCopy();
            _Events = _AllEvents.CreateFilteredCopyEvalOnce(FilterViewModel.FilterIncludesEvent);
            FilterViewModel.FilterChanged += FilterViewModel_FilterChanged;

            _service.PropertyChanged += service_PropertyChanged;
            _service.LogCleared += service_LogCleared;

            ExportCommand = new DelegateCommand(ExportLog);
            ClearCommand = new DelegateCommand(ClearLog, ClearLogCanExecute);
            ClearSystemErrorCommand = new DelegateCommand(ClearSystemError, ClearSystemErrorCanExecute);

            // The lambda takes the instance as t instead of capturing this; each change re-queries
            // whether Clear System Error may run.
            _sensorController.SystemErrorValue.PropertyChangedWeakSubscribe<LiveViewModel>(this, (t, s, e) => t.SystemErrorValue_PropertyChanged(s, e));
        }

        void FilterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DebugInfoIsChecked")
            {
                // The checkbox state is staged as the pending value and pushed only if no request
                // is already in flight; otherwise this handler only stages it.
                _sensorController.EnableDebugInfoLogsValue.PendingValue = FilterViewModel.DebugInfoIsChecked;

                if (!_sensorController.EnableDebugInfoLogsValue.IsRequestPending)
                {
                    _sensorController.EnableDebugInfoLogsValue.PushValueToServer();
                }
            }

            else if (e.PropertyName == "DebugErrorIsChecked")
            {
                _sensorController.EnableDebugErrorLogsValue.PendingValue = FilterViewModel.DebugErrorIsChecked;

                if (!_sensorController.EnableDebugErrorLogsValue.IsRequestPending)
                {
                    _sensorController.EnableDebugErrorLogsValue.PushValueToServer();
                }
            }
        }

        void SystemErrorValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ClearSystemErrorCommand.RaiseCanExecuteChanged();
        }

        private void FilterViewModel_FilterChanged()
        {
            _Events.ReapplyFilter();
        }

        /// <summary>
        /// Only UpTime and HourCount are copied into SystemTimeViewModel; other service property
        /// changes are ignored.
        /// </summary>
        void service_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UpTime":
                    SystemTimeViewModel.UpTime = _service.UpTime;
                    break;

                case "HourCount":
                    SystemTimeViewModel.HourCount = _service.HourCount;
                    break;

                default:
                    break;
            }
        }

        void ClearSystemError()
        {
            _sensorController.ClearSystemError();
        }

        bool ClearSystemErrorCanExecute()
        {
            // False when there is no controller, as after the designer constructor, or no
            // SystemErrorValue; otherwise true only while the sensor reports a system error.
            return _sensorController != null
                && _sensorController.SystemErrorValue != null
                && _sensorController.SystemErrorValue.ActualValue;
        }

        public static string GetExportedSystemLogFilter()
        {
            // Produces a dialog filter of the form "<localized name> (*.slg)|*.slg".
            return string.Format("{0} ({1})|{1}", LanguageConverter.ConvertTextKey(TextKey.SystemLog), LOG_FILE_PATTERN);
        }

        private void ExportLog()
        {
            // Holding Control while invoking export switches to CSV of the filtered events;
            // otherwise the binary format is written.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                ExportAsCSV();
                return;
            }

            ExportAsBinary();
        }

        /// <summary>
        /// Kept between exports; ShowExportDialog resets its filter, folder and file name on each
        /// use.
        /// </summary>
        SaveFileDialog _exportDialog;

        bool ShowExportDialog(string filter)
        {
            if (_exportDialog == null)
            {
                _exportDialog = new SaveFileDialog();
            }

            _exportDialog.Filter = filter;
            _exportDialog.FilterIndex = 0;

            SensorFamily family = ApplicationService.Instance.VESensorSessionService.Family;
            string path = SensorPaths.GetPath(family, SensorPaths.SystemLogs);
            // Opens in the last-used system log folder for this sensor family if it still exists;
            // null leaves the folder to the dialog.
            _exportDialog.InitialDirectory = Directory.Exists(path) ? path : null;
            _exportDialog.FileName = "";
            if (_exportDialog.ShowDialog() != true)
                return false;

            // Stored per family so the next export opens there; nothing is stored when the dialog
            // is cancelled.
            SensorPaths.SetPath(family, SensorPaths.SystemLogs, Path.GetDirectoryName(_exportDialog.FileName));

            return true;
        }

        void ExportAsBinary()
        {
            if (!ShowExportDialog(GetExportedSystemLogFilter()))
            {
                return;
            }

            // The header takes the service's timing state plus whatever sensor identity is
            // available; descriptor fields stay unset without a sensor or descriptor, and the name
            // and hardware address are filled only for a SensorDescriptor.
            var header = new LogEventSerialization.Header();

            header.UpTime = _service.UpTime;
            header.HourCount = _service.HourCount;
            header.BootNumber = _service.BootNumber;
            header.ClockTicksPerSecond = _service.ClockTicksPerSecond;
            header.SaveTime = DateTime.Now;

            Sensor sensor = ApplicationService.Instance.VESensorSessionService.Sensor;
            if (sensor != null)
            {
                BaseSensorDescriptor sensorDescriptor = sensor.Descriptor;

                if (sensorDescriptor != null)
                {
                    header.IPAddress = sensorDescriptor.IPAddress;
                }

                if (sensorDescriptor is SensorDescriptor)
                {
                    var s = (SensorDescriptor)sensorDescriptor;
                    header.SensorName = s.Name;
                    header.MACAddress = s.MACAddress;
                }
            }

            // Only IO, argument and access errors become the export-failed message; any other
            // exception propagates to the caller.
            try
            {
                // The export needs sensor.Dictionary.UniqueID, so without a sensor the error
                // message is shown and no file is written.
                if (sensor == null)
                {
                    HandleExportError();
                    return;
                }

                // Writes all of _AllEvents, not just the filtered view, together with the
                // service's EventTable.
                LogEventSerialization.Export(_exportDialog.FileName, header, _service.EventTable, _AllEvents, sensor.Dictionary.UniqueID);
            }
            catch (IOException)
            {
                HandleExportError();
            }
            catch (ArgumentException)
            {
                HandleExportError();
            }
            catch (UnauthorizedAccessException)
            {
                HandleExportError();
            }
        }

        void ExportAsCSV()
        {
            if (!ShowExportDialog("CSV Files|*.csv"))
            {
                return;
            }

            try
            {
                LogEventCSV.Export(Events, _exportDialog.FileName);
            }
            catch (IOException)
            {
                HandleExportError();
            }
            catch (ArgumentException)
            {
                HandleExportError();
            }
            catch (UnauthorizedAccessException)
            {
                HandleExportError();
            }
        }

        private static void HandleExportError()
        {
            MessageBox.Show(LanguageConverter.ConvertTextKey(TextKey.StringExportFailedText),
                LanguageConverter.ConvertTextKey(TextKey.StringExportFailedTitle));
        }

        /// <summary>
        /// True from ClearLog until the service raises LogCleared; while set, ClearCommand cannot
        /// execute, so a second reset cannot be requested meanwhile.
        /// </summary>
        bool _clearLogIsRunning;

        bool ClearLogIsRunning
        {
            get
            {
                return _clearLogIsRunning;
            }
            set
            {
                if (_clearLogIsRunning == value)
                    return;

                _clearLogIsRunning = value;
                ClearCommand.RaiseCanExecuteChanged();
            }
        }
        void ClearLog()
        {
            ClearLogIsRunning = true;

            ApplicationService.Instance.VESensorSessionService.ResetSystemDebugLog();
        }

        bool ClearLogCanExecute()
        {
            return !ClearLogIsRunning;
        }

        void service_LogCleared()
        {
            // The flag is reset through the base class's BeginInvoke rather than directly, so the
            // setter's CanExecuteChanged is raised in that deferred call.
            BeginInvoke(new Action(() =>
            {
            ClearLogIsRunning = false;
            }), null);
        }

        /// <summary>
        /// Detaches from the service so it no longer calls into this instance, then disposes both
        /// event collections.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            _service.PropertyChanged -= service_PropertyChanged;
            _service.LogCleared -= service_LogCleared;
            _AllEvents.Dispose();
            _Events.Dispose();
        }
    }
}
