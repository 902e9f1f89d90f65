/*
 * Backs a viewer for an exported system log. The load command asks for a file, imports its events
 * and header through LogEventSerialization, and turns the header into display strings and
 * system-time values. It then swaps the full event list. The displayed Events collection is a
 * filtered copy of that list, and its predicate is FilterViewModel.FilterIncludesEvent. Each
 * FilterChanged raised by a checkbox re-applies it. The converters at the end turn an hour count
 * and uptime pair into text for list timestamps and tooltips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Microsoft.Win32;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Dictionary;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.SystemDebugLog;
using BelveTor.Services;
using BelveTor.ViewModel;

namespace BelveTor.SystemDebugLog
{
    #region ViewModel
    #region ExportedViewModel
    /// <summary>
    /// Holds one imported log at a time; each successful load replaces the header strings, the
    /// system-time values and the whole event list.
    /// </summary>
    public class ExportedViewModel : ViewModelBase
    {
        public ExportedViewModel()
        {
            LoadCommand = new DelegateCommand(LoadLog);

            // FilterViewModel must exist before _Events is built, because its FilterIncludesEvent
            // method is the predicate handed to the filtered copy.
            FilterViewModel = new FilterViewModel();
            SystemTimeViewModel = new SystemTimeViewModel(false);

            _AllEvents = new BulkObservableCollection<LogEvent>();
            _Events = _AllEvents.CreateFilteredCopyEvalOnce(FilterViewModel.FilterIncludesEvent);

            // Subscribed after construction, so filter-table setup inside the FilterViewModel
            // constructor reaches no handler here.
            FilterViewModel.FilterChanged += FilterViewModel_FilterChanged;
        }

        #region Filtering
        private void FilterViewModel_FilterChanged ()
        {
            // Re-runs the predicate over the events, so a checkbox change shows or hides entries
            // without a reload.
            _Events.ReapplyFilter();
        }
        #endregion Filtering

        #region Properties - Filename
        private string _Filename;
        public string Filename
        {
            get { return _Filename; }
            private set
            {
                _Filename = value;
                NotifyPropertyChanged("Filename");
            }
        }

        public TextKey? _FilenameValidationMessage;
        /// <summary>
        /// Null while no message applies; LoadLog clears it as soon as a file has been chosen.
        /// </summary>
        public TextKey? FilenameValidationMessage
        {
            get { return _FilenameValidationMessage; }
            private set
            {
                _FilenameValidationMessage = value;
                NotifyPropertyChanged("FilenameValidationMessage");
            }
        }
        #endregion Properties - Filename

        #region Properties
        /// <summary>
        /// Header fields start empty so bindings show blank text before any file has been loaded.
        /// </summary>
        private string _SaveTime = "";

        public string SaveTime
        {
            get { return _SaveTime; }
            private set
            {
                _SaveTime = value;
                NotifyPropertyChanged("SaveTime");
            }
        }

        private string _SensorName = "";

        public string SensorName
        {
            get { return _SensorName; }
            private set
            {
                _SensorName = value;
                NotifyPropertyChanged("SensorName");
            }
        }

        private string _IPAddress = "";

        public string IPAddress
        {
            get { return _IPAddress; }
            private set
            {
                _IPAddress = value;
                NotifyPropertyChanged("IPAddress");
            }
        }

        private string _MACAddress = "";

        public string MACAddress
        {
            get { return _MACAddress; }
            private set
            {
                _MACAddress = value;
                NotifyPropertyChanged("MACAddress");
            }
        }
        #endregion Properties

        #region Collections
        /// <summary>
        /// Exposes the filtered copy, not _AllEvents, so bound views only see events a checked
        /// category includes.
        /// </summary>
        public ICollection<LogEvent> Events
        {
            get { return _Events; }
        }
        #endregion Collections

        #region ChildViewModels
        public SystemTimeViewModel SystemTimeViewModel { get; private set; }

        public FilterViewModel FilterViewModel { get; private set; }
        #endregion ChildViewModels

        OpenFileDialog _loadDialog;

        public DelegateCommand LoadCommand { get; private set; }

        #region Loading
        private void LoadLog()
        {
            // The dialog is created once and reused on later loads.
            if (_loadDialog == null)
            {
                _loadDialog = new OpenFileDialog();
            }

            SensorFamily family = ApplicationService.Instance.VESensorSessionService.Family;
            // The start folder is stored per sensor family; a stored folder that no longer exists
            // becomes null, which leaves the dialog's own default in place.
            string initialDirectory = SensorPaths.GetPath(family, SensorPaths.SystemLogs);

            _loadDialog.InitialDirectory = Directory.Exists(initialDirectory) ? initialDirectory : null;
            _loadDialog.Filter = LiveViewModel.GetExportedSystemLogFilter();
            _loadDialog.FilterIndex = 0;

            // ShowDialog returns bool?; cancel or close yields false or null, and the previously
            // loaded log stays untouched.
            if (_loadDialog.ShowDialog() != true)
            {
                return;
            }

            // Set before the import, so if the import fails the chosen name is still shown while
            // the earlier events remain.
            Filename = _loadDialog.FileName;
            FilenameValidationMessage = null;

            // Remember the directory we last imported from, for next time
            SensorPaths.SetPath(family, SensorPaths.SystemLogs, Path.GetDirectoryName(_loadDialog.FileName));

            try
            {
                List<LogEvent> events;
                LogEventSerialization.Header header;

                // Import reads the file and calls LookupDictionary with a unique ID whenever it
                // needs a device dictionary.
                LogEventSerialization.Import(_loadDialog.FileName, LookupDictionary, out events, out header);

                // Copied into the child view-model, which keeps its own time display.
                SystemTimeViewModel.HourCount = header.HourCount;
                SystemTimeViewModel.UpTime = header.UpTime;

                SaveTime = FormatSaveTime(header.SaveTime);
                SensorName = FormatSensorName(header.SensorName);
                IPAddress = FormatIPAddress(header.IPAddress);
                MACAddress = FormatMACAddress(header.MACAddress);

                // Clear followed by one bulk AddRange replaces the list rather than merging it
                // with the previous log.
                _AllEvents.Clear();
                _AllEvents.AddRange(events);

                // Just to be safe
                FilterViewModel_FilterChanged();
            }
            catch (Exception ex)
            {
                // HandleFileIOException reports whether it dealt with the exception; anything
                // unhandled is rethrown with "throw;", which keeps the original stack trace.
                if (!RuntimeError.HandleFileIOException(ex)) { throw; }
            }
        }

        /// <summary>
        /// Looks in the dictionary cache first; on a miss, it returns the connected sensor's
        /// dictionary without comparing it to uniqueID, and null when no sensor is connected.
        /// </summary>
        static DeviceDictionary LookupDictionary(string uniqueID)
        {
            // First, check the dictionary cache
            DeviceDictionary dictionary = BelveTor.Cache.DeviceDictionaryCache.Instance[uniqueID];
            if (dictionary != null) { return dictionary; }

            // Next, check the current sensor
            Sensor current = ApplicationService.Instance.VESensorSessionService.Sensor;
            if (current != null) { return current.Dictionary; }

            return null;
        }

        private void HandleLoadError()
        {
            FilenameValidationMessage = TextKey.IDS_ExportedSystemLogs_LoadFailed;
        }
        #endregion Loading

        #region Collection data filtering
        /// <summary>
        /// _AllEvents holds every imported event; _Events is the view of it that passes the current
        /// filters.
        /// </summary>
        FilteredBulkObservableCollection<LogEvent> _Events;
        BulkObservableCollection<LogEvent> _AllEvents;
        #endregion Collection data filtering

        #region Formatting
        /// <summary>
        /// "ddd" pads the day count to three digits and the backslashes escape the space and
        /// colons; for example, 2 days 3:04:05 gives "002 03:04:05".
        /// </summary>
        private string FormatUpTime(TimeSpan upTime)
        {
            return string.Format("{0:ddd\\ hh\\:mm\\:ss}", upTime);
        }

        private string FormatSaveTime(DateTime saveTime)
        {
            // Uses the current culture's default date and time pattern.
            return saveTime.ToString();
        }

        private string FormatSensorName(string sensorName)
        {
            // A null value becomes an empty string, so bound text is never null; the address
            // formatters below follow the same rule.
            if (sensorName == null) { return string.Empty; }

            return sensorName;
        }

        private string FormatIPAddress(BelveTor.Networking.IPv4Address ipAddress)
        {
            if (ipAddress == null) { return string.Empty; }

            return ipAddress.Text;
        }

        private string FormatMACAddress(BelveTor.Networking.MACAddress macAddress)
        {
            if (macAddress == null) { return string.Empty; }

            return macAddress.Text;
        }
        #endregion Formatting
    }
    #endregion ExportedViewModel

    #region FilterViewModel
    /// <summary>
    /// Keeps a table of category filters, each pairing a checkbox's getter and setter with an event
    /// predicate. An event is shown when any checked filter matches it.
    /// </summary>
    public class FilterViewModel : ViewModelBase
    {
        #region Filter
        /// <summary>
        /// Delegates let AllIsChecked and FilterIncludesEvent handle every category in the same
        /// way, without knowing which property sits behind each one.
        /// </summary>
        private class Filter
        {
            public Func<bool> GetIsChecked;
            public Action<bool> SetIsChecked;

            public Predicate<LogEvent> IncludesEvent;

            public Filter(Func<bool> getIsChecked, Action<bool> setIsChecked, Predicate<LogEvent> includesEvent)
            {
                GetIsChecked = getIsChecked;
                SetIsChecked = setIsChecked;

                IncludesEvent = includesEvent;
            }
        }
        #endregion Filter

        public FilterViewModel()
        {
            _filterTable = new List<Filter>();

            // "Other" matches every category outside the five listed keys, including both debug
            // keys, so debug events never count as Other even when their own filters are missing.
            _filterTable.Add(new Filter(() => OtherIsChecked, value => OtherIsChecked = value, e => e.CategoryTextKey != TextKey.IDS_PrintSpec_Event_Boot &&
                                                                                                    e.CategoryTextKey != TextKey.IDS_PrintSpec_Event_Warning &&
                                                                                                    e.CategoryTextKey != TextKey.IDS_PrintSpec_Event_Error &&
                                                                                                    e.CategoryTextKey != TextKey.IDS_PrintSpec_Event_DebugError &&
                                                                                                    e.CategoryTextKey != TextKey.IDS_PrintSpec_Event_DebugInfo));
            _filterTable.Add(new Filter(() => BootupIsChecked, value => BootupIsChecked = value, e => e.CategoryTextKey == TextKey.IDS_PrintSpec_Event_Boot));
            _filterTable.Add(new Filter(() => WarningIsChecked, value => WarningIsChecked = value, e => e.CategoryTextKey == TextKey.IDS_PrintSpec_Event_Warning));
            _filterTable.Add(new Filter(() => ErrorIsChecked, value => ErrorIsChecked = value, e => e.CategoryTextKey == TextKey.IDS_PrintSpec_Event_Error));
            // Debug filters exist only when debug info is enabled. Otherwise no filter matches
            // debug events, so they stay hidden, and AllIsChecked ignores them.
            if (App.IsDebugInfoEnabled)
            {
                DebugErrorIsVisible = true;
                _filterTable.Add(new Filter(() => DebugErrorIsChecked, value => DebugErrorIsChecked = value, e => e.CategoryTextKey == TextKey.IDS_PrintSpec_Event_DebugError));
                DebugInfoIsVisible = true;
                _filterTable.Add(new Filter(() => DebugInfoIsChecked, value => DebugInfoIsChecked = value, e => e.CategoryTextKey == TextKey.IDS_PrintSpec_Event_DebugInfo));
            }
        }

        /// <summary>
        /// The main categories start checked and the debug ones unchecked, so a fresh load shows
        /// every non-debug event.
        /// </summary>
        private bool _OtherIsChecked = true;
        public bool OtherIsChecked
        {
            get { return _OtherIsChecked; }
            set
            {
                _OtherIsChecked = value;
                UpdateFilters();
            }
        }

        private bool _BootupIsChecked = true;
        public bool BootupIsChecked
        {
            get { return _BootupIsChecked; }
            set
            {
                _BootupIsChecked = value;
                UpdateFilters();
            }
        }

        private bool _WarningIsChecked = true;
        public bool WarningIsChecked
        {
            get { return _WarningIsChecked; }
            set
            {
                _WarningIsChecked = value;
                UpdateFilters();
            }
        }

        private bool _ErrorIsChecked = true;
        public bool ErrorIsChecked
        {
            get { return _ErrorIsChecked; }
            set
            {
                _ErrorIsChecked = value;
                UpdateFilters();
            }
        }

        private bool _DebugErrorIsChecked;
        public bool DebugErrorIsChecked
        {
            get { return _DebugErrorIsChecked; }
            set
            {
                _DebugErrorIsChecked = value;
                UpdateFilters();
            }
        }

        private bool _DebugErrorIsVisible;
        public bool DebugErrorIsVisible
        {
            get { return _DebugErrorIsVisible; }
            // Calling UpdateFilters here also raises FilterChanged during construction, but no
            // handler is attached yet at that point.
            private set
            {
                _DebugErrorIsVisible = value;
                UpdateFilters();
            }
        }

        private bool _DebugInfoIsChecked;
        public bool DebugInfoIsChecked
        {
            get { return _DebugInfoIsChecked; }
            set
            {
                _DebugInfoIsChecked = value;
                UpdateFilters();
            }
        }

        private bool _DebugInfoIsVisible;
        public bool DebugInfoIsVisible
        {
            get { return _DebugInfoIsVisible; }
            private set
            {
                _DebugInfoIsVisible = value;
                UpdateFilters();
            }
        }

        /// <summary>
        /// Tri-state summary over the filter table only; with four filters and two checked, for
        /// example, the getter returns null.
        /// </summary>
        public bool? AllIsChecked
        {
            get
            {
                int checkedCount = _filterTable.Count(filter => filter.GetIsChecked());

                if (checkedCount == 0) return false;
                else if (checkedCount == _filterTable.Count) return true;
                return null; // indeterminite
            }
            set
            {
                // Null is ignored, so a checkbox cycling into its indeterminate state changes
                // nothing.
                if (value == null) return;

                // The flag stops each per-filter setter from raising FilterChanged, so the events
                // are filtered once rather than once per checkbox; property notifications still go
                // out.
                _skipFilterUpdate = true;
                _filterTable.ForEach(filter => filter.SetIsChecked(value == true));
                _skipFilterUpdate = false;

                UpdateFilters("AllIsChecked");
            }
        }

        bool _skipFilterUpdate = false;

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name; AllIsChecked is notified
        /// every time because any checkbox can change its value.
        /// </summary>
        void UpdateFilters([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            NotifyPropertyChanged(propertyName);
            NotifyPropertyChanged(() => AllIsChecked);

            if (_skipFilterUpdate)
                return;

            // Copies the delegate to a local before the null check, so the test and the call use
            // the same value.
            var filterChanged = FilterChanged;
            if (filterChanged != null) { filterChanged(); }
        }

        public event Action FilterChanged;

        /// <summary>
        /// Filters combine with OR: one checked matching filter is enough, and with every box
        /// unchecked no event is shown.
        /// </summary>
        public bool FilterIncludesEvent(LogEvent logEvent)
        {
            foreach (Filter filter in _filterTable)
            {
                // If the filter is checked, and includes the current event, then the event is included
                if (filter.GetIsChecked() && filter.IncludesEvent(logEvent))
                {
                    return true;
                }
            }

            // If we reach here, none of the checked filters includes the specified log event
            return false;
        }

        List<Filter> _filterTable;
    }
    #endregion FilterViewModel

    #region TimestampFormatter
    [Obsolete("Only to be used with XAML designer, since it doesn't handle generics.")]
    public class LogEventCollection : Collection<LogEvent> { }

    public abstract class ListViewTimestampFormatterBase : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be a boxed UInt32 and values[1] a boxed TimeSpan; fewer than two values
        /// or any other type, such as a boxed int, gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2) { return null; }
            var hourCount = values[0] as UInt32?;
            if (!hourCount.HasValue) { return null; }
            var upTime = values[1] as TimeSpan?;
            if (!upTime.HasValue) { return null; }
            return Format(hourCount.Value, upTime.Value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion only goes one way, from values to text.
            throw new NotSupportedException();
        }

        protected abstract object Format(UInt32 hourCount, TimeSpan time);
    }

    public class ListViewTimestampFormatter : ListViewTimestampFormatterBase
    {
        protected override object Format (UInt32 hourCount, TimeSpan time)
        {
            // For example, hourCount 12 and 1.02:03:04 give "12 - 001 02:03:04".
            return string.Format("{0} - {1:ddd\\ hh\\:mm\\:ss}", hourCount, time);
        }
    }

    public class ListViewToolTipFormatter : ListViewTimestampFormatterBase
    {
        protected override object Format (UInt32 hourCount, TimeSpan time)
        {
            // Adds six fractional digits; the same values plus half a second give "12 - 001
            // 02:03:04.500000".
            return string.Format("{0} - {1:ddd\\ hh\\:mm\\:ss\\.ffffff}", hourCount, time);
        }
    }
    #endregion TimestampFormatter
    #endregion ViewModel
}
