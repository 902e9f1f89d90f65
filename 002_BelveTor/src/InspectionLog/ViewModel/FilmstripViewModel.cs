/*
 * Keeps the list of captured inspection logs behind a filmstrip view, with its filtered view, its
 * selection and the commands that fetch, load, save and clear logs. Logs arrive from a capture
 * service one at a time, from user-chosen .ilg files or from .zip archives of them, and each
 * becomes a FilmstripItemViewModel added to one collection. That collection drives the filtered
 * copy, the selection checks and the memory check that may force a garbage collection. Before a
 * device download or an archive load, ProceedWithLogLoadOK weighs the estimated size against a
 * memory ceiling from app settings. Close requests get warnings while logs are unsaved or a
 * download is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Services;
using BelveTor.ViewModel;
using BelveTor.Common.Collections;
using BelveTor.Model.MemoryCore;
using Ookii.Dialogs.Wpf;
using System.Collections.Specialized;
using Microsoft.Win32;
using log4net;
using System.Threading.Tasks;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model;
using BelveTor.Languages;
using BelveTor.Common;
using BelveTor.Converters;
using System.Configuration;
using Utils;
using BelveTor.Model.ErrorHandling;
using System.Runtime;
using System.Runtime.ExceptionServices;

namespace BelveTor.InspectionLog.ViewModel
{
    /// <summary>
    /// Owns handler subscriptions on the capture service, the collections and the filter, and
    /// Dispose removes them again.
    /// </summary>
    public class FilmstripViewModel : ViewModelBase, IDisposable
    {
        private static ILog _log = LogManager.GetLogger(typeof(FilmstripViewModel));
        /// <summary>
        /// The extension constants are compared against FileInfo.Extension, which includes the
        /// leading dot; the pattern constants feed the file dialog filters.
        /// </summary>
        private const string LOG_FILE_EXTENSION = ".ilg";
        private const string LOG_FILE_PATTERN = "*.ilg";
        private const string ARCHIVE_FILE_EXTENSION = ".zip";
        private const string ARCHIVE_FILE_PATTERN = "*.zip";

        private readonly IEventAggregator _aggregator;
        private readonly FilmstripFilterViewModel _filters;
        /// <summary>
        /// Holds every log, saved or not; the filtered collection and the filter view model are
        /// both built from this instance.
        /// </summary>
        private readonly BulkObservableCollection<FilmstripItemViewModel> _capturedInspections;
        private readonly FilteredBulkObservableCollection<FilmstripItemViewModel> _filteredInspections;
        
        private FilmstripItemViewModel _selectedInspection;
        /// <summary>
        /// Starts empty rather than null, so SelectedInspectionsCount and the SequenceEqual check
        /// in the setter can always run.
        /// </summary>
        private List<FilmstripItemViewModel> _selectedInspections = new List<FilmstripItemViewModel>(); 
        private InspectionLogsCaptureService _captureService;

        public event EventHandler<ItemEventArgs<FilmstripItemViewModel>> SelectedInspectionChanged;

        public FilmstripViewModel(IEventAggregator aggregator)
        {
            _aggregator = aggregator;


            _capturedInspections = new BulkObservableCollection<FilmstripItemViewModel>();
            _capturedInspections.CollectionChangedBulk += capturedInspections_CollectionChangedBulk;

            // The filter that keeps every item shows all logs until FilmstripFilterViewModel
            // raises FilterChanged, which swaps in its own predicate.
            _filteredInspections = _capturedInspections.CreateFilteredCopyEvalOnce(v => true);

            _filters = new FilmstripFilterViewModel(aggregator, this, _capturedInspections);
            _filters.FilterChanged += filters_FilterChanged;

            _filteredInspections.CollectionChanged += _filteredInspections_CollectionChanged;
            _filteredInspections.CollectionChangedBulk += filteredInspections_CollectionChangedBulk;

            // Each handler lambda receives the subscribing instance as t and routes the call to
            // that instance's private method.
            CloseInterruptManager.ApplicationInstance.CloseRequestedWeakSubscribe(this, (t, s, e) => t.ApplicationCloseBlocker_CloseRequested(s, e));
            CloseInterruptManager.ConnectionInstance.CloseRequestedWeakSubscribe(this, (t, s, e) => t.ConnectionCloseBlocker_CloseRequested(s, e));

            ((SessionService)ApplicationService.Instance.VESensorSessionService).PropertyChanged += SensorSession_PropertyChanged;
        }


        void ApplicationCloseBlocker_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            // Any single log not yet written to disk is enough to add the warning; an empty list
            // adds none.
            if (CapturedInspections.Any((ci) => !ci.IsSavedToDisk))
            {
                e.Warnings.Add(new CloseWarning(TextKey.CloseWarning_UnsavedInspectionLogs, true, null));
            }
        }

        private void ConnectionCloseBlocker_CloseRequested(object sender, CloseRequestedEventArgs e) {
            // ReadProgress is non-null only while the capture service is in the Started state, so
            // this warning appears only during an active download.
            if (ReadProgress != null) {
                e.Warnings.Add(new CloseWarning(TextKey.CloseWarning_DownloadingLogsFromDevice, true, null));
            }
        }

        private void SensorSession_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The three feature flags depend on the current user's profile, so a user change
            // re-raises all of them for the bindings.
            if (e.PropertyName == "CurrentUser")
            {
                NotifyPropertyChanged(() => IsLoadLogsFromDeviceFeatureEnabled);
                NotifyPropertyChanged(() => IsDeleteLogsOnDeviceFeatureEnabled);
                NotifyPropertyChanged(() => IsModifyLoggingRulesEnabled);
            }
        }

        public bool IsLoadLogsFromDeviceFeatureEnabled
        {
            get { return UserProfileEnabledOn.LoadLogsFromDevice; }
        }

        public bool IsDeleteLogsOnDeviceFeatureEnabled
        {
            get { return UserProfileEnabledOn.DeleteLogsOnDevice; }
        }

        public bool IsModifyLoggingRulesEnabled
        {
            get { return UserProfileEnabledOn.ModifyLoggingRules; }
        }

        public FilmstripFilterViewModel Filters { get { return _filters; } }
        public BulkObservableCollection<FilmstripItemViewModel> CapturedInspections { get { return _capturedInspections; } }
        public IBulkObservableCollection<FilmstripItemViewModel> FilteredInspections { get { return _filteredInspections; } }
        
        public FilmstripItemViewModel SelectedInspection 
        {
            get { return _selectedInspection; }
            // Only SelectedInspections and the collection handler set this; Set returns false when
            // the value is unchanged, so the event fires only on a real change.
            private set
            {
                if (Set(() => SelectedInspection, ref _selectedInspection, value))
                {
                    if (SelectedInspectionChanged != null)
                    {
                        SelectedInspectionChanged(this, new ItemEventArgs<FilmstripItemViewModel>(_selectedInspection));
                    }
                }
            }
        }
        public IEnumerable<FilmstripItemViewModel> SelectedInspections 
        {
            get { return _selectedInspections; }
            set
            {
                // A null selection becomes an empty list, and ToList takes a snapshot so later
                // changes to the caller's sequence do not affect it.
                var newList = value == null ? new List<FilmstripItemViewModel>() : value.ToList();

                // An order-sensitive comparison, so the same items in a different order still
                // count as a new selection and raise notifications.
                if (!newList.SequenceEqual(_selectedInspections))
                {
                    _selectedInspections = newList;
                    NotifyPropertyChanged("SelectedInspections");
                    NotifyPropertyChanged("SelectedObjects");
                    NotifyPropertyChanged("SelectedInspectionsCount");

                    // The single selected item follows the multi-selection: if it is no longer
                    // part of it, the first item in the new list takes its place. An empty list
                    // leaves it unchanged.
                    if (newList.Any() && !newList.Contains(SelectedInspection))
                    {
                        SelectedInspection = newList.First();
                    }
                }
            }
        }

        public int SelectedInspectionsCount
        {
            get { return _selectedInspections.Count; }
        }

        /// <summary>
        /// Offers the selection as plain objects for binding to untyped selection lists; the setter
        /// drops any element that is not a FilmstripItemViewModel.
        /// </summary>
        public IEnumerable<object> SelectedObjects { 
            get { return SelectedInspections.OfType<object>(); }
            set { SelectedInspections = value.OfType<FilmstripItemViewModel>(); }
        }

        void filteredInspections_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_log.IsDebugEnabled) _log.DebugFormat("CollectionChangedBulk:{2} Added:{0} Removed:{1}",
                e.NewItems == null ? 0 : e.NewItems.Count,
                e.OldItems == null ? 0 : e.OldItems.Count,
                e.Action);
        }

        void _filteredInspections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_log.IsDebugEnabled) _log.DebugFormat("CollectionChanged:{2} Added:{0} Removed:{1}",
                e.NewItems == null ? 0 : e.NewItems.Count,
                e.OldItems == null ? 0 : e.OldItems.Count,
                e.Action);
        }
        void filters_FilterChanged(object sender, EventArgs e)
        {
            // Reassigning Filter hands the filtered collection the filter's current predicate so
            // it can rebuild its view.
            _filteredInspections.Filter = _filters.FilterMethod;
        }
        void capturedInspections_CollectionChangedBulk(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clears the single selection once its item has been removed from the collection, so
            // the view never points at a dropped log.
            if (!CapturedInspections.Contains(SelectedInspection))
            {
                SelectedInspection = null;
            }

            if (e.NewItems != null)
            {
                // Above 85% of MemoryUsageMax a collection always runs; between 60% and 85% it
                // runs in about one of ten batches (Next(10) returns 0 to 9). For example, 700 MB
                // used against a 1 GB ceiling is 0.68, giving that one-in-ten chance.
                bool needsGC = MemoryUsagePct > 0.85 ? true : MemoryUsagePct > 0.60 ? new Random().Next(10) == 0 : false;

                if (_logMem.IsDebugEnabled)
                {
                    _logMem.DebugFormat("LogsAdded Count:{0} MemCurrent:{1}, MemPct:{2:P2}, NeedGC:{3}",
                        CapturedInspections.Count, NumberToMemoryConverter.ToMemoryString(MemoryUsageCurrent, 1), MemoryUsagePct, needsGC);
                }

                if (needsGC)
                {
                    // The second Collect reclaims objects whose finalizers ran during
                    // WaitForPendingFinalizers.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }

        private void captureService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The whole switch runs through Invoke, the same path used for adding new logs.
            Invoke(() =>
            {
                var service = sender as InspectionLogsCaptureService;

                switch (e.PropertyName)
                {
                    case "CaptureState":
                        if (service.CaptureState == ItemSourceProgressState.Paused || service.CaptureState == ItemSourceProgressState.Error)
                        {
                            NotifyPropertyChanged(() => ReadProgress);
                        }
                        NotifyPropertyChanged(() => ReadProgress);
                        break;
                    // Both counts feed the ReadProgress fraction, so a change to either refreshes
                    // it.
                    case "ExpectedCount":
                    case "ReceivedCount":
                        NotifyPropertyChanged(() => ReadProgress);
                        break;
                }
            });
        }

        public InspectionLogsCaptureService CaptureService
        {
            get { return _captureService; }
            set
            {
                // Swapping services moves both handlers from the old instance to the new one;
                // assigning null only unsubscribes.
                if (value != _captureService)
                {
                    if (_captureService != null)
                    {
                        this._captureService.NewItem -= captureService_NewInspectionLog;
                        this._captureService.PropertyChanged -= captureService_PropertyChanged;
                    }

                    _captureService = value;

                    if (_captureService != null)
                    {
                        this._captureService.NewItem += captureService_NewInspectionLog;
                        this._captureService.PropertyChanged += captureService_PropertyChanged;
                    }

                    // ReadProgress is recomputed from the new service, or becomes null when there
                    // is none, so bindings are told after the swap.
                    BeginInvoke(() => NotifyPropertyChanged(() => ReadProgress));
                }
            }
        }

        public void captureService_NewInspectionLog(object sender, NewItemEventArgs <CapturedInspection> e)
        {
            // Each log delivered by the capture service is wrapped with the current sensor session
            // service and added through Invoke; the add then triggers the bulk handler and its
            // memory check.
            Invoke(() => {
                CapturedInspection inspection = e.Item;
                var sensorService = ApplicationService.Instance.VESensorSessionService;
                _capturedInspections.Add(new FilmstripItemViewModel(inspection, sensorService));
            });
        }

        public double? ReadProgress
        {
            get
            {
                var service = CaptureService;

                if (service == null) return null;

                // Gives progress only while the capture is Started, as received over expected; 25
                // of 100 yields 0.25. Any other state, and a missing service, yield null, which
                // the connection close warning and the UI read as not downloading.
                switch (service.CaptureState)
                {
                    case ItemSourceProgressState.Started:
                        return ((double)service.ReceivedCount) / service.ExpectedCount;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// A separate logger under the class name plus ".Memory", so memory tracing can be switched
        /// on apart from the main log.
        /// </summary>
        private static readonly ILog _logMem = LogManager.GetLogger(typeof(FilmstripViewModel).FullName + ".Memory");

        public static long MemoryUsageMax {
            get {
                // Falls back to 1 GiB (1,073,741,824 bytes) when the settings are absent or do not
                // parse.
                long maxBytes = 1024L * 1024L * 1024L; //1 Gigabyte
                try
                {
                    long userConfigBytes;
                    // Re-read on every access, so a changed setting takes effect on the next
                    // check.
                    if (long.TryParse(ConfigurationManager.AppSettings.Get("InspectionLog_MaxMemoryUsageBytes"), out userConfigBytes))
                    {
                        maxBytes = userConfigBytes;
                    }
                }
                catch (Exception) { }

                // In a 64-bit process the ...Bytes64 setting, when present and valid, replaces
                // whatever the first setting gave.
                if (Environment.Is64BitProcess)
                {
                    try
                    {
                        long userConfigBytes;
                        if (long.TryParse(ConfigurationManager.AppSettings.Get("InspectionLog_MaxMemoryUsageBytes64"), out userConfigBytes))
                        {
                            maxBytes = userConfigBytes;
                        }
                    }
                    catch (Exception) { }
                }

                return maxBytes;
            } 
        }
        
        public static long MemoryUsageCurrent {
            // Uses the process working set, which covers all physical memory the process holds,
            // not only the managed heap.
            get { return Process.GetCurrentProcess().WorkingSet64; }
        }

        public static double MemoryUsagePct {
            get { return ((double)MemoryUsageCurrent) / MemoryUsageMax; }
        }

        /// <summary>
        /// Returns whether loading roughly neededBytesEst more bytes looks affordable. It first
        /// asks MemoryFailPoint for the size plus 100 MB, then compares against MemoryUsageMax,
        /// then retries once after a full collection, and on a final failure shows the memory
        /// warning window.
        /// </summary>
        public bool ProceedWithLogLoadOK(long neededBytesEst, bool alreadyTriedGC = false)
        {
            // Rounds up to whole MiB and adds a 100 MB margin; 50 MiB plus one byte becomes 51 +
            // 100 = 151.
            int neededMB = (int)Math.Ceiling(((double)neededBytesEst) / (1024 * 1024)) + 100;
            
            try
            {
                // The fail point is released straight away; it serves only as a check that the
                // memory could be reserved.
                using (new MemoryFailPoint(neededMB))
                {
                    _logMem.DebugFormat("ProceedWithLogLoadOK.MemoryFailPoint({0}).Passed", neededMB);

                    return true;                    
                }
            }
            catch (InsufficientMemoryException)
            {
                _logMem.DebugFormat("ProceedWithLogLoadOK.MemoryFailPoint({0}).Fail", neededMB);
            }

            if (_logMem.IsDebugEnabled)
            {
                _logMem.DebugFormat("ProceedWithLogLoadOK Current:{0} Needed:{1} Max:{2}",
                NumberToMemoryConverter.ToMemoryString(MemoryUsageCurrent,0),
                NumberToMemoryConverter.ToMemoryString(neededBytesEst, 0),
                NumberToMemoryConverter.ToMemoryString(MemoryUsageMax, 0));
            }

            // Reached only when MemoryFailPoint refused; this is a second chance against the
            // configured ceiling.
            if (neededBytesEst + MemoryUsageCurrent < MemoryUsageMax)
            {
                _logMem.DebugFormat("ProceedWithLogLoadOK.Passed");

                return true;
            }

            // The recursive call passes true, so at most one forced collection happens per check,
            // and the retry runs both tests again.
            if (!alreadyTriedGC)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();


                _logMem.DebugFormat("ProceedWithLogLoadOK.GarbageCollect");

                return ProceedWithLogLoadOK(neededBytesEst, true);
            }

            _logMem.DebugFormat("ProceedWithLogLoadOK.Failed");

            MemoryWarningWindowViewModel.Show();

            return false;
        }

        /// <summary>
        /// A new command is built on each property read; CanExecute requires a session that reports
        /// a captured-log count.
        /// </summary>
        public DelegateCommand ObtainFromDeviceCommand { get {
            return new DelegateCommand((param) =>
            {
                if (ApplicationService.Instance.VESensorSessionService.InspectionLogsTotalCapturedValue == null) return;

                // The device's incoming queue size in bytes serves as the memory estimate for the
                // download.
                var incomingQueueSizeBytes = ApplicationService.Instance.VESensorSessionService.LiveDeviceStatusService.RawDeviceStatus.InspectionLogIncomingQueueSizeBytes;

                if (!ProceedWithLogLoadOK(incomingQueueSizeBytes)) return;

                ApplicationService.Instance.VESensorSessionService.PublishInspectionLogs();
            }, (param) => ApplicationService.Instance.VESensorSessionService.InspectionLogsTotalCapturedValue != null);
        } }

        public DelegateCommand FlushCommand
        {
            get
            {
                // The execute body repeats the CanExecute check, since the session value can
                // become null after the command was enabled.
                return new DelegateCommand((param) =>
                {
                    if (ApplicationService.Instance.VESensorSessionService.InspectionLogsTotalCapturedValue == null) return;

                    ApplicationService.Instance.VESensorSessionService.FlushInspectionLogs();
                }, (param) => ApplicationService.Instance.VESensorSessionService.InspectionLogsTotalCapturedValue != null);
            }
        }

        public DelegateCommand AbortPublishCommand
        {
            get
            {
                return new DelegateCommand((param) =>
                {
                    ApplicationService.Instance.VESensorSessionService.AbortPublishInspectionLogs();
                });
            }
        }

        public DelegateCommand<object> LoadCommand { get { 
            return new DelegateCommand<object>(param =>
                {
                    var dialog = new OpenFileDialog();
                    dialog.Multiselect = true;

                    // Builds a single combined filter, "label (*.zip;*.ilg)|*.zip;*.ilg", so
                    // archives and plain logs can be picked together.
                    dialog.Filter = string.Format("{0} ({1})|{1}", LanguageConverter.ConvertTextKey(TextKey.CapturedInspections_LoadLogsDialog), string.Join(";", ARCHIVE_FILE_PATTERN, LOG_FILE_PATTERN));

                    dialog.FilterIndex = 0;
                    string sensorPathValue = SensorPaths.GetPath(ApplicationService.Instance.VESensorSessionService.Family, SensorPaths.InspectionLogs);
                    // A remembered folder that no longer exists becomes null, leaving the dialog's
                    // own default.
                    dialog.InitialDirectory = Directory.Exists(sensorPathValue) ? sensorPathValue : null;

                    var result = dialog.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        // The alert is shown non-blocking, then the load runs on this same thread,
                        // and the alert is closed once it returns.
                        var alert = new AlertWindowViewModel(true);
                        alert.Body.Add(TextKey.AlertMessage_LoadingCapturedInspection);
                        AlertWindowViewModel.ShowAndNoBlocking(alert);
                        LoadInspectionLogs(dialog);
                        alert.CloseWindow();
                    }
                });
        } }

        /// <summary>
        /// Adds each selected file's logs to CapturedInspections in dialog order, marking them
        /// saved since they came from disk. Any exception that RuntimeError.HandleFileIOException
        /// does not handle is rethrown.
        /// </summary>
        public void LoadInspectionLogs(OpenFileDialog dialog)
        {
            // Remembers the folder of the first selected file as the next default for this sensor
            // family.
            SensorPaths.SetPath(ApplicationService.Instance.VESensorSessionService.Family, SensorPaths.InspectionLogs, Path.GetDirectoryName(dialog.FileName));

            // Each stream holds exactly one serialized log, read by the FilmstripItemViewModel
            // constructor.
            Action<Stream> loadLogAction = (fileStream) =>
            {
                using (var fileBinaryReader = new System.IO.BinaryReader(fileStream))
                {
                    var filmStripItem = new FilmstripItemViewModel(fileBinaryReader);

                    filmStripItem.IsSavedToDisk = true;

                    CapturedInspections.Add(filmStripItem);
                }
            };

            try
            {
                DateTime start = DateTime.Now;

                foreach (var fileName in dialog.FileNames)
                {
                    var fileInfo = new FileInfo(fileName);

                    // The extension is compared exactly against ".zip", so a file with any other
                    // extension takes the plain log branch.
                    if (fileInfo.Extension == ARCHIVE_FILE_EXTENSION)
                    {
                        using (var fileStream = fileInfo.OpenRead())
                        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                        {
                            //We don't want to wait to load a log that will fail, so default to bailing on one too many.
                            if (!ProceedWithLogLoadOK(archive.Entries.Sum(e => e.Length))) return;

                            // A single buffer is reused across entries and grows only when an
                            // entry is larger than any seen before, so it ends at the size of the
                            // largest entry.
                            byte[] buffer = new byte[0];

                            foreach (var entry in archive.Entries)
                            {
                                if (entry.Length > buffer.Length)
                                {
                                    Array.Resize(ref buffer, (int)entry.Length);
                                }
                                using (var entryStream = entry.Open())
                                {
                                    int total = 0, read;
                                    // Stream.Read may return fewer bytes than asked, so it loops
                                    // until the entry's full uncompressed length is in the buffer
                                    // or the stream ends.
                                    while (total < (int)entry.Length && (read = entryStream.Read(buffer, total, (int)entry.Length - total)) > 0)
                                        total += read;
                                }


                                // The memory stream is limited to this entry's length, so leftover
                                // bytes from a larger earlier entry are never read.
                                using (var memoryStream = new MemoryStream(buffer, 0, (int)entry.Length))
                                {
                                    loadLogAction(memoryStream);
                                }
                            }
                        }
                    }
                    else // uncompressed inspection log from this pc
                    {
                        using (var fileStream = fileInfo.OpenRead()) 
                        { 
                            loadLogAction(fileStream);
                        }
                    }
                }

                TimeSpan runTime = DateTime.Now - start;
                _logMem.DebugFormat("totalSeconds:{0}", runTime.TotalSeconds);

            }
            catch (Exception e)
            {
                if (!RuntimeError.HandleFileIOException(e))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Both commands are enabled only when the parameter is a non-empty sequence of items.
        /// </summary>
        public DelegateCommand<IEnumerable<FilmstripItemViewModel>> SaveCommand { get {
            return new DelegateCommand<IEnumerable<FilmstripItemViewModel>>(OnSave, (e) => e is IEnumerable<FilmstripItemViewModel> && (e as IEnumerable<FilmstripItemViewModel>).Any());
        } }
        public DelegateCommand<IEnumerable<FilmstripItemViewModel>> ClearCommand { get {
            return new DelegateCommand<IEnumerable<FilmstripItemViewModel>>(OnClear, (e) => e is IEnumerable<FilmstripItemViewModel> && (e as IEnumerable<FilmstripItemViewModel>).Any());
        } }

        public void OnSave(IEnumerable<FilmstripItemViewModel> itemsToSaveParam)
        {
            var itemsToSave = itemsToSaveParam.ToList();

            var dialog = new SaveFileDialog();

            // Two filter choices, archive first and single log second.
            dialog.Filter = string.Format("{0} ({1})|{1}|{2} ({3})|{3}",
                LanguageConverter.ConvertTextKey(TextKey.InspectionLog_SaveAs_Archive), ARCHIVE_FILE_PATTERN,
                LanguageConverter.ConvertTextKey(TextKey.InspectionLog_SaveAs_Log), LOG_FILE_PATTERN);
            // More than one item gets 0 and a single item gets 1.
            dialog.FilterIndex = itemsToSave.Count > 1 ? 0 : 1;

            var family = ApplicationService.Instance.VESensorSessionService.Family;
            dialog.InitialDirectory = SensorPaths.GetPath(family, SensorPaths.InspectionLogs);

            var result = dialog.ShowDialog();
            
            if (!result.HasValue || !result.Value) return;

            var alert = new AlertWindowViewModel(true);
            alert.Body.Add(TextKey.CapturedInspections_OnSave_Alert);

            // The write runs on a worker task. The continuation fires only on failure: it closes
            // the alert, then on BeginInvoke passes the inner exception to HandleFileIOException,
            // and if that declines, rethrows it with its original stack.
            Task.Run(() => SaveInspectionLogs(dialog.FileName, itemsToSaveParam, alert)).ContinueWith(t =>
            {
                alert.CloseWindow();
                var ex = t.Exception.InnerException;
                BeginInvoke(() =>
                {
                    if (!RuntimeError.HandleFileIOException(ex))
                    {
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                });
            }, TaskContinuationOptions.OnlyOnFaulted);

            AlertWindowViewModel.Show(alert);
        }

        /// <summary>
        /// Writes the items as one archive or as separate .ilg files, depending on the extension
        /// chosen, then flags them saved and closes the alert. It is called from a worker task by
        /// OnSave.
        /// </summary>
        private void SaveInspectionLogs(string dialogFileName, IEnumerable<FilmstripItemViewModel> itemsToSaveParam, AlertWindowViewModel alertWindow) {
            var itemsToSave = itemsToSaveParam.ToList();

            var family = ApplicationService.Instance.VESensorSessionService.Family;

            FileInfo saveFileInfo = new FileInfo(dialogFileName);

            //Save the location the user chose to be default.
            SensorPaths.SetPath(family, SensorPaths.InspectionLogs, Path.GetDirectoryName(dialogFileName));

            // The names are materialized once, before any file is created, so the existence checks
            // for plain logs run against the folder as it was before this save.
            var saveFileNames = GetSaveFileNames(itemsToSave, saveFileInfo).ToList();

            if (saveFileInfo.Extension == ARCHIVE_FILE_EXTENSION)
            {
                // FileMode.Create replaces an existing archive of the same name.
                using (var fileStream = new System.IO.FileStream(saveFileInfo.FullName, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(fileStream, ZipArchiveMode.Create))
                    {
                        //create entry
                        foreach (var fullEntryFileName in saveFileNames)
                        {
                            // Entry names come from GetSaveFileNames, for example run.0001.ilg and
                            // run.0002.ilg inside run.zip.
                            var entry = archive.CreateEntry(fullEntryFileName.Item2);
                            using (Stream zipEntryStream = entry.Open())
                            {
                                using (var entryBinaryWriter = new System.IO.BinaryWriter(zipEntryStream))
                                {
                                    fullEntryFileName.Item1.ToStream(entryBinaryWriter);
                                    entryBinaryWriter.Flush();
                                }
                            }
                        }
                    }
                }
            }
            else // version for saving individual log files
            { 
                foreach (var fullEntryFileName in saveFileNames)
                {
                    var filmStripItem = fullEntryFileName.Item1;
                    // Plain logs go to the chosen file's folder under their generated names, not
                    // always under the exact name typed.
                    FileInfo fileInfo = new FileInfo(saveFileInfo.DirectoryName + "\\" + fullEntryFileName.Item2);
                    using (var fileStream = fileInfo.Open(FileMode.Create))
                    {
                        using (var fileBinaryWriter = new System.IO.BinaryWriter(fileStream))
                        {
                            filmStripItem.ToStream(fileBinaryWriter);
                        }
                    }
                }
            }

            //Now set the IsSaved so the filtering changes.
            foreach (var ci in itemsToSave)
            {
                // Runs only after every write succeeds, so an exception leaves items unsaved and
                // the unsaved-logs close warning in place.
                ci.IsSavedToDisk = true;
            }

            alertWindow.CloseWindow();
        }

        private DirectoryInfo ChooseDirectory()
        {
            // Starts at the sensor family's remembered log folder and, on confirmation, stores the
            // chosen folder as the new default; returns null when cancelled.
            var dialog = new VistaFolderBrowserDialog();
            var family = ApplicationService.Instance.VESensorSessionService.Family;
            dialog.SelectedPath = SensorPaths.GetPath(family, SensorPaths.InspectionLogs);
            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                //Save the location the user chose to be default.
                SensorPaths.SetPath(family, SensorPaths.InspectionLogs, dialog.SelectedPath);

                return new DirectoryInfo(dialog.SelectedPath);
            }

            return null;
        }

        //<Item, FileName>
        private static IEnumerable<Tuple<FilmstripItemViewModel, string>> GetSaveFileNames(List<FilmstripItemViewModel> items, FileInfo fileName)
        {
            // The lowercased comparison accepts any casing of .zip when choosing the naming
            // scheme.
            var extension = fileName.Extension;
            var isArchive = extension.ToLowerInvariant() == ARCHIVE_FILE_EXTENSION;

            //The index is added to the end.

            if (!isArchive && items.Count == 1)
            {
                // A single plain log keeps exactly the name the user chose.
                yield return new Tuple<FilmstripItemViewModel,string>(items[0], fileName.Name);
                yield break;
            }


            var noExtension = Path.GetFileNameWithoutExtension(fileName.FullName);
            var duplicateCheckDirectory = isArchive ? null : fileName.Directory;

            // namei counts candidate names while itemi counts items. When a name already exists on
            // disk, itemi is stepped back so the same item tries the next number. Saving two logs
            // as run.ilg with run.0001.ilg present yields run.0002.ilg and run.0003.ilg.
            for (int namei = 0, itemi = 0; itemi < items.Count; itemi++)
            {
                var item = items[itemi];
                // D4 pads to four digits, giving names such as base.0001.ilg.
                var itemFileName = string.Format("{0}.{1:D4}{2}", noExtension, ++namei, LOG_FILE_EXTENSION);
                if (duplicateCheckDirectory != null && new FileInfo(duplicateCheckDirectory + @"\" + itemFileName).Exists)
                {
                    //Don't write, have to try again with next name index, so set itemi back one.
                    itemi--;                    
                }
                else
                {
                    yield return new Tuple<FilmstripItemViewModel, string>(item, itemFileName);
                }
            }
        }

        public void OnClear(IEnumerable<FilmstripItemViewModel> param)
        {
            // The sequence is copied first, so passing the live selection or the collection itself
            // does not change while items are removed.
            _capturedInspections.RemoveRange(param.ToList());
        }



        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer among the members here; the call only follows the standard
            // dispose pattern.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unhooks the capture service and collection handlers so this view model stops
                // receiving new logs and bulk change events.
                if (this._capturedInspections != null)
                {
                    if (this._captureService != null)
                    {
                        this._captureService.NewItem -= captureService_NewInspectionLog;
                        this._captureService.PropertyChanged -= captureService_PropertyChanged;
                    }
                    this._capturedInspections.CollectionChangedBulk -= capturedInspections_CollectionChangedBulk;
                }
                if (this._filters != null)
                {
                    // Unhooks the filter and filtered-collection handlers added in the
                    // constructor.
                    this._filters.FilterChanged -= filters_FilterChanged;
                }
                if (this._filteredInspections != null)
                {
                    this._filteredInspections.CollectionChanged -= _filteredInspections_CollectionChanged;
                    this._filteredInspections.CollectionChangedBulk -= filteredInspections_CollectionChangedBulk;
                }
            }
        }
    }
}
