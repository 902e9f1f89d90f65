/*
 * Backs the sensor neighborhood screen. It mirrors the discovery service's sensors into an
 * observable active list, loads favorite groups from Favorites.xml and keeps them auto-saved, and
 * exposes commands to connect, disconnect, edit, back up, restore or update a sensor. Connection
 * work goes through ApplicationService: a command stamps the descriptor's RequestId and starts the
 * service, and the LoginRequired, LoginSuccess and ConnectionSuccess handlers branch on that
 * RequestId. Editing a secured sensor uses a UDP login whose state sits in one shared loginStatus
 * paced by a retry timer. The constructor subscribes to service events that OnDispose removes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Common.Collections;
using BelveTor.Common.WeakEvents;
using BelveTor.Enums;
using BelveTor.Events;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.CloseInterrupt;
using BelveTor.Model.Common;
using BelveTor.Networking;
using BelveTor.SensorNeighborhood.View;
using BelveTor.Services;
using BelveTor.ViewModel;
using System.Diagnostics;
using BelveTor.Helpers;
using BelveTor.View;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;


namespace BelveTor.SensorNeighborhood.ViewModel
{
    /// <summary>
    /// View model for the neighborhood screen. It owns the active sensor list, the favorites and
    /// the UDP login retry state, and reaches every service through ApplicationService.Instance.
    /// </summary>
    public class SensorNeighborhoodViewModel : ViewModelBase
    {
        /// <summary>
        /// Used to reach the firmware update command, the ShowProgressMeter flag and the settings
        /// page's edit command.
        /// </summary>
        private readonly BelveTor.ViewModel.MainWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Sensors shown in the list. It is filled from the discovery service in the constructor
        /// and on each discovered add. A sensor entered by address is added once its IsConnected
        /// changes. Each added item gets ActiveSensor_PropertyChanged attached.
        /// </summary>
        private readonly ObservableCollection<BelveTor.Model.SensorDescriptor> _activeSensors;
        private string _ipaddresssearchtext;
        private readonly IEventAggregator _aggregator;
        private readonly NetworkNeighborhoodViewModel _networkNeighborhoodViewModel;
        private bool _searching;
        /// <summary>
        /// Model-level favorite groups. FavoriteGroups is a view-model projection over this
        /// collection, so groups are added here and appear there.
        /// </summary>
        private BulkObservableCollection<SensorFavoriteGroup> _favoriteGroups;
        /// <summary>
        /// Built after the favorites are loaded. Its FavoritesChanged event drives the
        /// FavoriteSensors notification, and OnDispose disposes it.
        /// </summary>
        private FavoritesAutoSave _favoriteAutoSave;
        /// <summary>
        /// Ticks every LOGIN_RETRY_INTERVAL_MSEC while a UDP login waits for its reply. It is
        /// started and stopped only through _currentLoginStatus.
        /// </summary>
        private readonly DispatcherTimer _LoginRetryTimer;
        /// <summary>
        /// The one UDP login in flight. Each new login resets it, so only one attempt is tracked at
        /// a time.
        /// </summary>
        private loginStatus _currentLoginStatus;

        /// <summary>
        /// Shared placeholder returned by Sensors when the active list is empty, so a bound list
        /// always has one row.
        /// </summary>
        private static readonly BelveTor.Model.SensorDescriptor _SensorDescriptorEmpty = new BelveTor.Model.SensorDescriptor();
        /// <summary>
        /// True from construction until the first discovered-sensor change has been handled on the
        /// dispatcher.
        /// </summary>
        public bool Searching
        {
            get
            {
                return this._searching;
            }
            set
            {
                if (this._searching != value)
                {
                    this._searching = value;
                    this.NotifyPropertyChanged("Searching");
                }
            }
        }
        public static BelveTor.Model.SensorDescriptor SensorDescriptorEmpty
        {
            get
            {
                return _SensorDescriptorEmpty;
            }
        }
        /// <summary>
        /// Yields only the placeholder when no sensor is active. Otherwise it orders by IsVESensor;
        /// false sorts before true and OrderBy keeps the original order among equal keys, so non-VE
        /// sensors come first in insertion order. As an iterator it is re-evaluated on every
        /// enumeration, which is why list changes raise a Sensors notification.
        /// </summary>
        public IEnumerable<BelveTor.Model.SensorDescriptor> Sensors
        {
            get
            {
                if (!_activeSensors.Any())
                {
                    yield return SensorDescriptorEmpty;
                }
                else
                {
                    var tempSensors = _activeSensors.OrderBy(s => s.IsVESensor);
                    foreach (SensorDescriptor s in tempSensors)
                    {
                        yield return s;
                    }
                }
            }
        }

        /// <summary>
        /// Assigned by RestoreFavorites. The private setter raises no change notification, so a
        /// later reassignment is not announced for this property.
        /// </summary>
        public ICollection<SensorFavoriteGroupViewModel> FavoriteGroups
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from the application singleton on every access rather than cached here.
        /// </summary>
        public VESessionService SensorSession
        {
            get
            {
                return ApplicationService.Instance.VESensorSessionService;
            }
        }
        /// <summary>
        /// Flattens every group's sensors in group order, so a sensor kept in two groups appears
        /// twice.
        /// </summary>
        public IEnumerable<SensorDescriptor> FavoriteSensors
        {
            get
            {
                return FavoriteGroups.SelectMany(fg => fg.Sensors);
            }
        }

        public IBulkObservableCollection<SensorDescriptor> DiscoveredSensors
        {
            get
            {
                return ApplicationService.Instance.SensorNeighborhoodDiscoveryService.DiscoveredSensors;
            }
        }
        public ObservableCollection<SensorDescriptor> ActiveSensors
        {
            get
            {
                return _activeSensors;
            }
        }
        /// <summary>
        /// Latest computed set of duplicated addresses. The list also serves as the lock for the
        /// lazy setup and for every read and write of its contents.
        /// </summary>
        private readonly List<IPv4Address> _DuplicateIPAddresses = new List<IPv4Address>();
        /// <summary>
        /// The getter is an iterator, so none of its body runs until a caller starts enumerating.
        /// The first enumeration wires up the recalculation; later ones only copy the current list.
        /// </summary>
        public IEnumerable<IPv4Address> DuplicateIPAddresses
        {
            get
            {
                lock (_DuplicateIPAddresses)
                {
                    // First enumeration only. It builds a delayer with a 50 ms span whose
                    // DelayedEvent recomputes the list from the discovery service. The delayer is
                    // then hooked to bulk collection changes and to the PropertyChanged of every
                    // current and future sensor.
                    if (_DuplateIPAddressCalculator == null)
                    {
                        var discoveredSensors = ApplicationService.Instance.SensorNeighborhoodDiscoveryService.DiscoveredSensors;
                        _DuplateIPAddressCalculator = new EventDelayer<EventArgs>(TimeSpan.FromMilliseconds(50));
                        _DuplateIPAddressCalculator.DelayedEvent += delegate (object s, EventDelayer<EventArgs>.DelayedEventArgs e)
                        {
                            lock (discoveredSensors)
                            {
                                DuplicateIPAddresses = discoveredSensors.Select(sd => sd.IPAddress).GroupBy(ip => ip).Where(grp => grp.Count() > 1).Select(grp => grp.Key).ToArray();
                            }
                        };
                        discoveredSensors.CollectionChangedBulk += _DuplateIPAddressCalculator.Enqueue;
                        foreach (var sensor in discoveredSensors)
                            sensor.PropertyChanged += _DuplateIPAddressCalculator.Enqueue;


                        // Moves the per-sensor subscription along with collection membership:
                        // added sensors start triggering recalculation and removed ones stop.
                        discoveredSensors.CollectionChangedBulk += delegate (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                        {
                            if (e.NewItems != null)
                            {
                                foreach (var newitem in e.NewItems)
                                    (newitem as SensorDescriptor).PropertyChanged += _DuplateIPAddressCalculator.Enqueue;
                            }
                            if (e.OldItems != null)
                            {
                                foreach (var oldItem in e.OldItems)
                                    (oldItem as SensorDescriptor).PropertyChanged -= _DuplateIPAddressCalculator.Enqueue;
                            }
                        };

                        // Queues the first calculation so the list is filled without waiting for a
                        // change.
                        _DuplateIPAddressCalculator.Enqueue(null, null);
                    }
                }
                // Yielding works on a copy taken under the lock, so a recalculation can replace the
                // list while a caller is still enumerating the copy.
                IPv4Address[] snapshot;
                lock (_DuplicateIPAddresses)
                    snapshot = _DuplicateIPAddresses.ToArray();
                foreach (var ip in snapshot)
                    yield return ip;
            }
            // Compares element by element in order, and only a differing sequence replaces the
            // contents. The change notification is raised after the lock has been released.
            protected set
            {
                bool changed = false;
                lock (_DuplicateIPAddresses)
                {
                    if (!_DuplicateIPAddresses.SequenceEqual(value))
                    {
                        _DuplicateIPAddresses.Clear();
                        _DuplicateIPAddresses.AddRange(value);
                        changed = true;
                    }
                }
                if (changed)
                    NotifyPropertyChanged(() => DuplicateIPAddresses);
            }
        }
        /// <summary>
        /// Created by the first enumeration of DuplicateIPAddresses and null until then.
        /// </summary>
        private EventDelayer<EventArgs> _DuplateIPAddressCalculator;

        /// <summary>
        /// Raises a change only for a different string; null and empty count as different values.
        /// </summary>
        public string IpAddressSearchText
        {
            get { return _ipaddresssearchtext; }
            set
            {
                if (_ipaddresssearchtext != value)
                {
                    _ipaddresssearchtext = value;
                    NotifyPropertyChanged("IpAddressSearchText");
                }
            }
        }

        private bool _isSensorConnected = false;
        /// <summary>
        /// Set to true by ConnectionSuccess for non-IVU connects, and to false on a kickoff and on
        /// dispose. Equal values return early, so no redundant notification goes out.
        /// </summary>
        public bool IsSensorConnected
        {
            get { return _isSensorConnected; }
            set
            {

                if (value == _isSensorConnected)
                    return;

                _isSensorConnected = value;
                NotifyPropertyChanged("IsSensorConnected");
            }
        }

        private bool _isManualIPAddrSensorConnecting = false;
        /// <summary>
        /// The getter is derived from ManualIPAddrSensor and is false while none has been chosen.
        /// ManualIPSensor_PropertyChanged raises its notification.
        /// </summary>
        public bool IsManualIPAddrSensorConnecting
        {
            get { return ManualIPAddrSensor != null && ManualIPAddrSensor.IsConnecting; }
            set
            {

                if (value == _isManualIPAddrSensorConnecting)
                    return;

                _isManualIPAddrSensorConnecting = value;
                NotifyPropertyChanged("IsManualIPAddrSensorConnecting");
            }
        }
        private bool _IsUserProfileSupported = false;

        /// <summary>
        /// Copied into every backup and restore window view model that performBackupAndRestore
        /// creates.
        /// </summary>
        public bool IsUserProfileSupported
        {
            get { return _IsUserProfileSupported; }
            set
            {

                if (value == _IsUserProfileSupported)
                    return;

                _IsUserProfileSupported = value;
                NotifyPropertyChanged("IsUserProfileSupported");
            }
        }

        /// <summary>
        /// Publishes DisconnectSensorEvent with a null payload and returns true in every case, so
        /// SensorStartCommand always continues past its check.
        /// </summary>
        public bool ConfirmDisconnectPrompt()
        {
            _aggregator.GetEvent<DisconnectSensorEvent>().Publish(null);
            return true;
        }

        /// <summary>
        /// Order matters here. The active list's handler is attached before any sensor is added, so
        /// the initial sensors get their PropertyChanged hook too, and the toolbar commands exist
        /// before the favorites load. Copying the discovered sensors and subscribing to their
        /// changes both happen under that collection's lock, so an add made while holding the same
        /// lock cannot fall between the copy and the subscription.
        /// </summary>
        public SensorNeighborhoodViewModel(IEventAggregator aggregator,
            BelveTor.ViewModel.MainWindowViewModel mainWindowViewModel)
        {

            _aggregator = aggregator;
            _mainWindowViewModel = mainWindowViewModel;
            Searching = true;
            _activeSensors = new ObservableCollection<SensorDescriptor>();
            // Every change requeries commands, hooks new sensors, and raises Sensors, whose
            // content depends on this list.
            _activeSensors.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e)
                {
                    HandleCommandRequery(s, e);
                    if (e.NewItems != null)
                    {
                        foreach (SensorDescriptor sd in e.NewItems.OfType<SensorDescriptor>())
                            sd.PropertyChanged += ActiveSensor_PropertyChanged;
                    }
                    NotifyPropertyChanged(() => Sensors);
                };
            AddFavoriteGroupCommand = new DelegateCommand(AddFavoriteGroup);
            #region initialize the start up/backup command for toolbar
            // Each target command is wrapped twice: an IP variant and a favorite variant, both
            // taking an address string that is first resolved to a descriptor. SensorStartCommand
            // and SensorBackupRestoreCommand build a new command on each read, so each wrapper
            // keeps the instance it received here.
            SensorStartIPCommand = CreateAddManualIPCommand(SensorStartCommand);
            SensorStartFavoriteCommand = CreateAddFavoriteCommand(SensorStartCommand);
            FirmwareUpdateIPCommand = CreateAddManualIPCommand(_mainWindowViewModel.FirmwareUpdateCommand);
            FirmwareUpdateFavoriteCommand = CreateAddFavoriteCommand(_mainWindowViewModel.FirmwareUpdateCommand);
            BackupRestoreViaIPCommand = CreateAddManualIPCommand(SensorBackupRestoreCommand);
            BackupRestoreFavoriteCommand = CreateAddFavoriteCommand(SensorBackupRestoreCommand);
            #endregion
            // Must run before anything reads FavoriteGroups, because it creates that collection.
            RestoreFavorites();
            _networkNeighborhoodViewModel = new NetworkNeighborhoodViewModel(aggregator);

            var discoveredSensors = ApplicationService.Instance.SensorNeighborhoodDiscoveryService.DiscoveredSensors;
            lock (discoveredSensors)
            {
                foreach (SensorDescriptor sensor in discoveredSensors)
                    _activeSensors.Add(sensor);
                discoveredSensors.CollectionChanged += DiscoveredSensors_CollectionChanged;
            }

            ApplicationService.Instance.VESensorSessionService.LiveDeviceStatusService.KickoffEvent += OnLiveDeviceStatusServiceKickoffEvent;
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.LoginResponseReceived += SensorNeighborhoodDiscoveryService_LoginResponseReceived;

            ApplicationService.Instance.LoginSuccess += ApplicationService_LoginSuccess_EventHandler;
            ApplicationService.Instance.LoginRequired += ApplicationService_LoginRequired_EventHandler;
            ApplicationService.Instance.ConnectionSuccess += ApplicationService_ConnectionSuccess_EventHandler;

            RuntimeError.Created += RuntimeError_Created;

            // Created and left stopped. loginStatus starts it when a UDP login is sent.
            _LoginRetryTimer = new DispatcherTimer();
            _LoginRetryTimer.Interval = new TimeSpan(0, 0, 0, 0, LOGIN_RETRY_INTERVAL_MSEC);
            _LoginRetryTimer.Stop();
            _LoginRetryTimer.Tick += _LoginRetryTimer_Tick;

            // Handing the timer to loginStatus lets reset, StartTimer and StopTimer control it.
            _currentLoginStatus = new loginStatus(_LoginRetryTimer);
        }
        /// <summary>
        /// Holds the credentials, request id, token and retry count of the UDP login in flight,
        /// together with the timer that paces the retries. reset puts every field back to its idle
        /// value and stops the timer. All three timer calls tolerate a null timer.
        /// </summary>
        public class loginStatus
        {
            readonly DispatcherTimer _timer;
            /// <summary>
            /// True from sending a login until a reply arrives. The tick handler and the response
            /// handler both do nothing while it is false.
            /// </summary>
            public bool ActivelyWaiting;
            public MACAddress MACAddress;
            public UInt32 RequestId;
            public UInt32 LoginToken;
            public UInt32 RetryCount;
            public SensorDescriptor Descriptor;
            public String Username;
            public String Password;

            public loginStatus(DispatcherTimer theTimer)
            {
                _timer = theTimer;
                reset();
            }
            public void reset()
            {
                ActivelyWaiting = false;
                MACAddress = null;
                RequestId = (UInt32)LoginFunctionId.LOGIN_NO_ACTION;
                LoginToken = 0;
                RetryCount = 0;
                Username = "";
                Password = "";
                Descriptor = null;
                if (_timer != null)
                    _timer.Stop();
            }
            public void StartTimer()
            {
                if (_timer != null)
                    _timer.Start();
            }
            public void StopTimer()
            {
                if (_timer != null)
                    _timer.Stop();
            }
        }
        /// <summary>
        /// Logger named after this class, used for the command-state debug lines.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// While a login is outstanding, each tick resends the same descriptor, credentials and
        /// request id over UDP and restarts the timer. Once RetryCount exceeds MAX_LOGIN_RETRY, the
        /// timer stops and an access-denied alert with Banner_Login_Error_2 is shown.
        /// ActivelyWaiting is not cleared in this method.
        /// </summary>
        void _LoginRetryTimer_Tick(object sender, EventArgs e)
        {
            if (_currentLoginStatus.ActivelyWaiting)
            {
                if (_currentLoginStatus.RetryCount++ > MAX_LOGIN_RETRY)
                {
                    _currentLoginStatus.StopTimer();
                    DisplayAccessDeniedDialog(TextKey.Banner_Login_Error_2);
                    return;
                }
                _currentLoginStatus.RetryCount++;
                ApplicationService.Instance.SensorNeighborhoodDiscoveryService.UserLoginViaUDP(_currentLoginStatus.Descriptor, _currentLoginStatus.Username, _currentLoginStatus.Password, _currentLoginStatus.RequestId);
                _currentLoginStatus.StartTimer();
            }
        }

        /// <summary>
        /// Values compared against the byte LoginResponse carried by a UDP login reply.
        /// </summary>
        public enum AccessResult : int
        {
            ACCESS_ALLOWED = 0,
            ACCESS_INVALID_ARGUMENT = 1,
            ACCESS_UNKNOWN_USER = 2,
            ACCESS_INCORRECT_PASSWORD = 3,
            ACCESS_RESTRICTED = 4,
            ACCESS_MASTER_USER = 5
        }

        /// <summary>
        /// Request ids sent with a UDP login. LOGIN_NO_ACTION is the idle value that reset
        /// restores.
        /// </summary>
        public enum LoginFunctionId : int
        {
            LOGIN_NO_ACTION = 0,
            LOGIN_CHANGE_SENSOR_PROPERTIES = 869
        }

        /// <summary>
        /// Acts only while a login is waiting. It clears the flag and stops the timer first, so a
        /// later duplicate reply finds nothing to do. The reply is then used only when its MAC
        /// address equals that of the descriptor the login was sent for.
        /// </summary>
        void SensorNeighborhoodDiscoveryService_LoginResponseReceived(object sender, EventArgs e)
        {
            if (_currentLoginStatus.ActivelyWaiting)
            {
                _currentLoginStatus.ActivelyWaiting = false;
                _currentLoginStatus.StopTimer();
                SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs args = (SensorNeighborhoodDiscoveryService.DiscoveryLoginServiceEventArgs)e;
                if (args.MacAddress == _currentLoginStatus.Descriptor.MACAddress)
                {
                    // On success the token is kept. The edit dialog then opens modally on the UI
                    // thread, carrying the request id and token, with the main window blurred
                    // until it closes.
                    if (args.LoginResponse == (Byte)AccessResult.ACCESS_ALLOWED)
                    {
                        _currentLoginStatus.LoginToken = args.LoginToken;

                        BeginInvoke(new Action(() =>
                        {
                            PopUpHelper.BlurParent();

                            SensorEditDialogViewModel viewModel = new SensorEditDialogViewModel(_currentLoginStatus.Descriptor);
                            viewModel.RequestIdUDP = _currentLoginStatus.RequestId;
                            viewModel.RequestTokenUDP = _currentLoginStatus.LoginToken;

                            SensorEditDialogView view = new SensorEditDialogView();

                            view.Owner = System.Windows.Application.Current.MainWindow;
                            view.Language = System.Windows.Application.Current.MainWindow.Language;
                            view.DataContext = viewModel;

                            view.Owner = System.Windows.Application.Current.MainWindow;
                            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            view.ShowDialog();
                            //enable everything at the end
                            PopUpHelper.UnBlurParent();

                        }));
                    }
                    else
                    {
                        // An unknown user or a wrong password reopens the login dialog with the
                        // matching error marker and the previous entries. Restricted and
                        // master-user replies end with an access-denied alert. Any other
                        // non-allowed value, such as ACCESS_INVALID_ARGUMENT, reopens the dialog
                        // with no error marked.
                        bool usernameErr = false;
                        bool passwordErr = false;
                        if (args.LoginResponse == (byte)AccessResult.ACCESS_UNKNOWN_USER)
                        {
                            usernameErr = true;
                        }
                        else if (args.LoginResponse == (byte)AccessResult.ACCESS_INCORRECT_PASSWORD)
                        {
                            passwordErr = true;
                        }
                        else if ((args.LoginResponse == (byte)AccessResult.ACCESS_RESTRICTED) ||
                            (args.LoginResponse == (byte)AccessResult.ACCESS_MASTER_USER))
                        {
                            DisplayAccessDeniedDialog(TextKey.Login_Access_Denied_Message_Body);
                            return;
                        }
                        PerformLoginUserWithDiscovery(_currentLoginStatus.Descriptor, usernameErr, passwordErr, _currentLoginStatus.Username, _currentLoginStatus.Password);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the favorites from scratch. It creates a fresh model collection, wraps it in a
        /// transformed view-model collection that makes one SensorFavoriteGroupViewModel per group,
        /// then adds the groups read from Favorites.xml in the application data folder.
        /// </summary>
        public void RestoreFavorites()
        {
            _favoriteGroups = new BulkObservableCollection<SensorFavoriteGroup>();
            var favVM = new TransformedBulkObservableCollection<SensorFavoriteGroup, SensorFavoriteGroupViewModel>(_favoriteGroups, (f) => { return new SensorFavoriteGroupViewModel(f, _favoriteGroups); });
            FavoriteGroups = favVM;
            favVM.CollectionChanged += FavoriteGroups_CollectionChanged;


            string favoriteFilename = System.IO.Path.Combine(ApplicationPaths.ApplicationData, "Favorites.xml");
            // Any of the caught exceptions is swallowed and loading stops where it failed, so a
            // missing or unreadable file leaves an empty or partly filled collection.
            try
            {
                SerializedFavoritesList list = new SerializedFavoritesList(favoriteFilename);
                foreach (SensorFavoriteGroup g in list.GetFavorites())
                    _favoriteGroups.Add(g);
            }
            catch (FileNotFoundException)
            {
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            // Ensures at least one group exists, named by AddFavoriteGroup, which also selects it.
            if (_favoriteGroups.Count < 1)
            {
                AddFavoriteGroup();
            }
            // The auto-save object receives the collection and file name only after loading and
            // the default group are in place.
            _favoriteAutoSave = new FavoritesAutoSave(_favoriteGroups, favoriteFilename);
            // Every favorites change raises FavoriteSensors, since its flattened result depends on
            // all groups.
            _favoriteAutoSave.FavoritesChanged += delegate (object s, EventArgs e)
            {
                NotifyPropertyChanged<IEnumerable<SensorDescriptor>>(() => FavoriteSensors);
            };
        }
        /// <summary>
        /// Keeps the selection valid. If the selected group is no longer in the collection, the
        /// last group becomes selected, or null when none remain.
        /// </summary>
        void FavoriteGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!FavoriteGroups.Contains(SelectedFavoriteGroup))
            {
                SelectedFavoriteGroup = FavoriteGroups.LastOrDefault();
            }
        }

        /// <summary>
        /// Posts CommandManager.InvalidateRequerySuggested through BeginInvoke so WPF re-evaluates
        /// CanExecute on bound commands after sensor state that those predicates read has changed.
        /// </summary>
        private void HandleCommandRequery(object sender, EventArgs e)
        {
            BeginInvoke(CommandManager.InvalidateRequerySuggested, null);
        }


        /// <summary>
        /// Connection, state and address changes affect the start, edit and disconnect predicates,
        /// so they trigger a requery. IsConnecting is re-raised under the same name on this view
        /// model.
        /// </summary>
        void ActiveSensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsConnected":
                case "ConnectionState":
                case "IPAddress":
                    HandleCommandRequery(sender, e);
                    break;
                case "IsConnecting":
                    NotifyPropertyChanged("IsConnecting");
                    break;
            }
        }

        /// <summary>
        /// Handles the sensor chosen through an IP or favorite command. An IsConnected change adds
        /// it to the active list unless a sensor with the same IP address is already there.
        /// IsConnecting is forwarded as IsManualIPAddrSensorConnecting.
        /// </summary>
        void ManualIPSensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsConnected":
                    AddUnlessPresent(_activeSensors, ManualIPAddrSensor);
                    HandleCommandRequery(sender, e);
                    break;
                case "IsConnecting":
                    NotifyPropertyChanged("IsManualIPAddrSensorConnecting");
                    break;
            }
        }

        /// <summary>
        /// Ignored unless the VE session is started. Banner_Sensor_Disconnected_2 acts as the
        /// no-message value, so a reason not listed keeps it and the handler does nothing further.
        /// </summary>
        private void OnLiveDeviceStatusServiceKickoffEvent(object sender, KickoffEventArgs e)
        {
            if (ApplicationService.Instance.VESensorSessionService.ServiceState != ServiceStateType.Started)
                return;

            TextKey msgTextId = TextKey.Banner_Sensor_Disconnected_2;
            switch (e.KickoffReason)
            {
                case KickoffReasonType.KickoffNewConnection:
                    msgTextId = TextKey.Banner_Kickoff_New_Connection;
                    break;
                case KickoffReasonType.KickoffConnectionTimeout:
                    msgTextId = TextKey.Banner_Kickoff_Connection_Timeout;
                    break;
                case KickoffReasonType.KickoffConnectionLost:
                    msgTextId = TextKey.Banner_Kickoff_Connection_Lost;
                    break;
                case KickoffReasonType.KickoffInvalidNetworkAddress:
                    msgTextId = TextKey.Banner_Sensor_Disconnected_6;
                    break;
                case KickoffReasonType.KickoffNetworkAddressChanged:
                    msgTextId = TextKey.Banner_Sensor_Disconnected_8;
                    break;
                case KickoffReasonType.KickoffNetworkConfigurationChanged:
                    msgTextId = TextKey.Banner_Sensor_Disconnected_7;
                    break;
                case KickoffReasonType.KickoffFirmwareUpdate:
                    msgTextId = TextKey.Banner_Kickoff_Firmware_Update;
                    break;
                case KickoffReasonType.KickoffSystemRestore:
                    msgTextId = TextKey.Banner_Kickoff_System_Restore;
                    break;
                case KickoffReasonType.KickoffShutdown:
                    msgTextId = TextKey.Banner_Kickoff_Shutdown;
                    break;
                default:
                    break;
            }
            // For a listed reason, the view switches to the home tab at once. The disconnect event
            // and the alert with the chosen text are posted through BeginInvoke to run afterwards.
            if (msgTextId != TextKey.Banner_Sensor_Disconnected_2)
            {
                //if this sensor we are trying to connect to is invalid. stop the connection attempt here
                IsSensorConnected = false;
                _aggregator.GetEvent<RequestTabEvent>().Publish(GlobalEnums.MainTabPageID.HOME_PAGE_ID);
                BeginInvoke(() =>
                {
                    _aggregator.GetEvent<DisconnectSensorEvent>().Publish(null);
                    BelveTor.ViewModel.AlertWindowViewModel.Show(new AlertWindowViewModel(false)
                    {
                        Body = { msgTextId }
                    });
                });
            }
        }
        /// <summary>
        /// Milliseconds between UDP login retries, read by the constructor to set the timer
        /// interval.
        /// </summary>
        private static readonly int LOGIN_RETRY_INTERVAL_MSEC = 3000;
        /// <summary>
        /// Limit that the timer tick checks RetryCount against.
        /// </summary>
        private static readonly int MAX_LOGIN_RETRY = 2;
        /// <summary>
        /// The runtime error window now shown, or null. RuntimeError_Created opens a new one only
        /// while this is null.
        /// </summary>
        private BelveTor.View.RuntimeErrorView _runtimeErrorView;

        /// <summary>
        /// On a new runtime error, captures the first recorded error. If no error window is open,
        /// it builds and shows a non-modal one owned by the main window on the UI thread. Failures
        /// while building or showing the window are swallowed.
        /// </summary>
        void RuntimeError_Created(object sender, EventArgs e)
        {
            lock (this)
            {
                RuntimeError err = RuntimeError.RecordedErrors.FirstOrDefault();
                if (_runtimeErrorView != null)
                    return;

                BeginInvoke(() =>
                     {
                         try
                         {
                             PopUpHelper.BlurParent();
                             var VM = new RuntimeErrorViewModel(err);
                             var view = new RuntimeErrorView()
                             {
                                 DataContext = VM,
                                 Owner = System.Windows.Application.Current.MainWindow,
                                 Language = System.Windows.Application.Current.MainWindow.Language,
                                 WindowStartupLocation = WindowStartupLocation.CenterOwner
                             };
                             view.Closed += runtimeErrorView_Closed;
                             _runtimeErrorView = view;
                             view.Show();
                             PopUpHelper.UnBlurParent();
                         }
                         catch (Exception)
                         {
                         }
                     });
            }
        }

        /// <summary>
        /// Detaches itself, clears the stored window only if it is the one closing, then clears all
        /// recorded errors. The next Created event therefore opens a fresh window with a new first
        /// error.
        /// </summary>
        void runtimeErrorView_Closed(object sender, EventArgs e)
        {
            var view = (RuntimeErrorView)sender;
            view.Closed -= runtimeErrorView_Closed;
            if (_runtimeErrorView == view)
            {
                _runtimeErrorView = null;
            }
            RuntimeError.ClearAllEntries();

        }
        public NetworkNeighborhoodViewModel NetworkNeighborhood
        {
            get
            {
                return _networkNeighborhoodViewModel;
            }
        }
        /// <summary>
        /// A new command is built on each read. Execute stops the current service, stamps the
        /// backup/restore request id and starts the service, so the login flow ends in
        /// performBackupAndRestore. CanExecute needs a descriptor, no active VE session descriptor,
        /// and whatever SensorStartCommand would allow.
        /// </summary>
        public DelegateCommand<SensorDescriptor> SensorBackupRestoreCommand
        {
            get
            {
                return new DelegateCommand<SensorDescriptor>((descriptor) =>
                {
                    ApplicationService.Instance.StopService();
                    descriptor.RequestId = StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE;
                    ApplicationService.Instance.StartService(descriptor);

                },
                (param) =>
                {
                    var descriptor = param as SensorDescriptor;
                    if (descriptor == null)
                        return false;

                    if (ApplicationService.Instance.VESensorSessionService.ActiveDescriptor != null)
                        return false;

                    return SensorStartCommand.CanExecute(descriptor);
                });
            }
        }

        //called by either new async code for IV_G5 - or by HandleLoginSuccess - to take care of Backup and Restore 
        public void performBackupAndRestore(BaseSensorDescriptor descriptor, uint loginResponse)
        {
            // Maps the login response to window options. ACCESS_ALLOWED enables both backup and
            // restore, ACCESS_MASTER_USER only backup, ACCESS_RESTRICTED only restore, and
            // NOT_USING_LS_PWORD shows nothing. Any other value shows the access-denied alert.
            // Each window also receives IsUserProfileSupported.
            if (loginResponse == (uint)LoginResponses.ACCESS_ALLOWED) //The normal way for 1.300.X firmware or greater. This IV-G5 should have LS_Pword
            {
                var viewModel = new BackupRestoreWindowViewModel(descriptor, null)
                {
                    IsBackupEnabled = true,
                    IsRestoreEnabled = true,
                    IsUserProfileSupported = IsUserProfileSupported,

                };
                BackupRestoreWindowViewModel.Show(viewModel);
            }
            else if (loginResponse == (uint)LoginResponses.ACCESS_MASTER_USER)
            {
                var viewModel = new BackupRestoreWindowViewModel(descriptor, null)
                {
                    IsBackupEnabled = true,
                    IsUserProfileSupported = IsUserProfileSupported,

                };
                BackupRestoreWindowViewModel.Show(viewModel);
            }
            else if (loginResponse == (uint)LoginResponses.ACCESS_RESTRICTED)
            {
                var viewModel = new BackupRestoreWindowViewModel(descriptor, null)
                {
                    IsRestoreEnabled = true,
                    IsUserProfileSupported = IsUserProfileSupported,

                };
                BackupRestoreWindowViewModel.Show(viewModel);
            }
            else if (loginResponse == (uint)LoginResponses.NOT_USING_LS_PWORD) //this IV-G5 has LP Password switched on
            {
                return;
            }
            else
            {
                DisplayAccessDeniedDialog(TextKey.Login_Access_Denied_Message_Body);
            }

        }

        /// <summary>
        /// Dialog view model of the latest discovery-bypass login, replaced on every
        /// PerformLoginUserWithDiscovery call.
        /// </summary>
        public BannerLoginWindowVM LoginWindowVM { get; set; }
        /// <summary>
        /// Invokes an empty action at ContextIdle priority, so the call returns only after the
        /// dispatcher has run queued work of higher priority, such as layout and rendering.
        /// </summary>
        protected static void AllowUIToUpdate()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(delegate { }));
        }

        /// <summary>
        /// Shows an alert with a single OK button, the access-denied header and the given body,
        /// then unblurs the main window so a caller that blurred it before a login ends unblurred.
        /// </summary>
        public static void DisplayAccessDeniedDialog(TextKey messageTextKey)
        {
            var warningViewModel = new AlertWindowViewModel(false);
            warningViewModel.Buttons.Clear();
            warningViewModel.Buttons.Add(TextKey.OK, null);
            warningViewModel.HeaderText = TextKey.Login_Access_Denied_Message_Header;
            warningViewModel.Body.Add(messageTextKey);
            AlertWindowViewModel.Show(warningViewModel);
            PopUpHelper.UnBlurParent();
        }

        /// <summary>
        /// Forwards to HandleLoginSuccess, the same path taken after a successful dialog login.
        /// </summary>
        void ApplicationService_LoginSuccess_EventHandler(object sender, BaseSensorDescriptor descriptor)
        {
            HandleLoginSuccess(descriptor);
        }
        /// <summary>
        /// Shows the login dialog for a descriptor that needs credentials, passing the descriptor's
        /// request id. Only an emulator whose dialog returns false is torn down here: the service
        /// stops, the emulator process is killed and the connection flags are cleared. In every
        /// other case the entered user name and the dialog's LoginResponse decide the path.
        /// </summary>
        void ApplicationService_LoginRequired_EventHandler(object sender, BaseSensorDescriptor descriptor)
        {
            descriptor.IsConnecting = true;
            var viewModel = new BannerLoginWindowVM();
            viewModel.SensorParameter = descriptor;
            viewModel.RequestID = descriptor.RequestId;
            uint loginResponse = (uint)LoginResponses.NOT_USING_LS_PWORD;
            if (!BannerLoginWindowVM.Show(viewModel) && descriptor.IsEmulator)
            {
                ApplicationService.Instance.StopService();
                if (MainWindowViewModel.VE_EmulatorProcess != null)
                {
                    MainWindowViewModel.VE_EmulatorProcess.Kill();
                    MainWindowViewModel.VE_EmulatorProcess = null;
                }
                descriptor.IsConnecting = false;
                descriptor.IsConnected = false;
                return;
            }
            descriptor.LoginName = viewModel.UserName;
            loginResponse = viewModel.LoginResponse;
            ushort requestId = descriptor.RequestId;
            // Allowed and no-login-required responses take the success path. Any other response
            // stops the service first. A firmware update then gets an access-denied alert, and
            // backup/restore goes to performBackupAndRestore, which can still open a limited
            // window for master-user or restricted responses. A refused connect request shows
            // nothing here.
            if (loginResponse == (uint)LoginResponses.ACCESS_ALLOWED || loginResponse == (uint)LoginResponses.ACCESS_NO_LOGIN_REQUIRED)
            {
                HandleLoginSuccess(descriptor);
            }
            else
            {
                ApplicationService.Instance.StopService(true);
                if (requestId == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE)
                {

                    //show error messages box here - access denied as even on the IV-G5, the MASTER USER does not have
                    //enough privileges to do a firmware update - firmware update is via a Card or if the sensor is connected
                    //then using an Admin login account
                    DisplayAccessDeniedDialog(TextKey.Login_Access_Denied_Message_Body);
                }
                else if (requestId == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE)
                {
                    performBackupAndRestore(descriptor, loginResponse);
                }
            }
            // Cleared on every path that reaches this point, whatever the response was.
            descriptor.IsConnecting = false;
        }
        /// <summary>
        /// Acts only on connect requests and publishes ConnectSensorEvent. For every series except
        /// IVU it also clears IsConnecting and marks the view connected; for IVU those flags are
        /// left as they are here.
        /// </summary>
        void ApplicationService_ConnectionSuccess_EventHandler(object sender, BaseSensorDescriptor descriptor)
        {
            if (descriptor.RequestId == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT)
            {
                _aggregator.GetEvent<ConnectSensorEvent>().Publish(descriptor);
                if (descriptor.SeriesID != ProductFamily.BANNER_SENSOR_SERIES_IVU)
                {
                    descriptor.IsConnecting = false;
                    IsSensorConnected = true;
                }
            }
        }
        /// <summary>
        /// Tells the user when the session the login starts is aborted before it runs (the
        /// sensor refused or dropped it), with the session's reason.
        /// </summary>
        private void ShowAbortedConnection(BaseSensorDescriptor descriptor)
        {
            // Passes the VE session service and a callback that reports the reason for this
            // descriptor. HandleLoginSuccess calls this before starting the session, so the watch
            // is already in place when the session starts.
            SessionStartWatch.WhenAborted(ApplicationService.Instance.VESensorSessionService, reason => ShowAbortedConnection(descriptor, reason));
        }

        /// <summary>
        /// Clears IsConnecting, then posts a modal dialog showing the sensor's IP text and the
        /// reason to the UI thread through BeginInvoke.
        /// </summary>
        private void ShowAbortedConnection(BaseSensorDescriptor descriptor, string reason)
        {
            descriptor.IsConnecting = false;
            BeginInvoke(() => new AbortedConnectionDialogView
            {
                IPAddress = descriptor.IPAddress.Text,
                ErrorDescription = reason,
                Owner = System.Windows.Application.Current.MainWindow,
            }.ShowDialog());
        }

        /// <summary>
        /// Branches on the RequestId stamped by the command that started the service. Connect
        /// starts the session service. Firmware update and backup/restore first stop the service
        /// and then run their own flow. Any other request id does nothing.
        /// </summary>
        void HandleLoginSuccess(BaseSensorDescriptor descriptor)
        {
            ushort requestId = descriptor.RequestId;

            if (requestId == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT)
            {
                ShowAbortedConnection(descriptor);
                ApplicationService.Instance.StartSessionService();
            }
            else if (requestId == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_FW_UPDATE)
            {
                ApplicationService.Instance.StopService();
                // Runs the update directly when already on the UI thread; otherwise it queues it
                // there at ContextIdle priority.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    _mainWindowViewModel.PerformFirmwareUpdate(descriptor);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        _mainWindowViewModel.PerformFirmwareUpdate(descriptor);
                    }));
                }
            }
            else if (requestId == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_BACKUP_RESTORE)
            {
                //for non-IVG5 sensors the MASTER USER and Admin User are the same login ID. As such these sensors do not require a login to backup and restore
                ApplicationService.Instance.StopService();
                // Backup/restore reaching this point is treated as fully allowed, so both backup
                // and restore are enabled.
                performBackupAndRestore(descriptor, (uint)LoginResponses.ACCESS_ALLOWED);
            }
        }

        /// <summary>
        /// A new command is built on each read, so the wrappers created in the constructor each
        /// hold their own instance.
        /// </summary>
        public DelegateCommand<SensorDescriptor> SensorStartCommand
        {
            get
            {
                return new DelegateCommand<SensorDescriptor>(
                    (descriptor) =>
                    {
                        // If the session already holds this sensor, starting it again only
                        // switches tab: preferences for a VE sensor, diagnostics otherwise.
                        SessionService ss = ApplicationService.Instance.SensorSessionService;
                        if (ss != null)
                        {
                            Sensor sensor = ss.Sensor;
                            if (sensor != null && descriptor == sensor.Descriptor)
                            {
                                var page = descriptor.IsVESensor ? GlobalEnums.MainTabPageID.PREFERENCE_PAGE_ID : GlobalEnums.MainTabPageID.DIAGNOSTICS_PAGE_ID;
                                _aggregator.GetEvent<RequestTabEvent>().Publish(page);
                                return;
                            }
                        }

                        if (!ConfirmDisconnectPrompt())
                        {
                            return;
                        }

                        // An incompatible sensor is never started. Its alert can instead open the
                        // firmware folder.
                        if (descriptor.IsIncompatible)
                        {
                            ShowAlertForIncompatibleSensors(descriptor);
                            return;
                        }

                        // Stamps the connect request id that HandleLoginSuccess and
                        // ConnectionSuccess check, and marks the sensor connecting before the
                        // service starts.
                        descriptor.RequestId = StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT;
                        descriptor.IsConnecting = true;
                        ApplicationService.Instance.StartService(descriptor);
                    },
                    (param) =>
                    {
                        // Checks run in this order. The command is disabled while the session is
                        // starting or stopping. It is enabled for the sensor the session already
                        // holds, even while the progress meter shows. Otherwise it is disabled
                        // while the meter shows, without a nonzero IP address, or when already
                        // connected, and enabled only in the NotConnected or Available states.
                        // Each evaluation is logged at debug level with the MAC address.
                        var descriptor = param as SensorDescriptor;
                        if (descriptor == null)
                        {
                            return false;
                        }

                        bool result = new Func<SensorDescriptor, bool>(delegate (BelveTor.Model.SensorDescriptor selectedDescriptor)
                        {
                            SessionService ss = ApplicationService.Instance.SensorSessionService;
                            if (ss != null)
                            {
                                if (ss.ServiceState == ServiceStateType.Starting || ss.ServiceState == ServiceStateType.Stopping)
                                {
                                    return false;
                                }
                                else
                                {
                                    Sensor selectedSensor = ss.Sensor;
                                    if (selectedSensor != null && param == selectedSensor.Descriptor)
                                    {
                                        return true;
                                    }
                                }
                            }
                            
                            if (_mainWindowViewModel.ShowProgressMeter)
                            {
                                return false;
                            }

                            if (selectedDescriptor.IPAddress == null || selectedDescriptor.IPAddress.AddressInt == 0)
                            {
                                return false;
                            }

                            if (selectedDescriptor.IsConnected)
                            {
                                return false;
                            }

                            switch (selectedDescriptor.ConnectionState)
                            {
                                case ConnectionStateType.NotConnected:
                                case ConnectionStateType.Available:
                                    return true;
                                default:
                                    return false;
                            }

                        }).Invoke(descriptor);

                        Log.DebugFormat("SensorStartCommand.CanExecute({0}) = {1}", descriptor.MACAddress, result);
                        return result;
                    });
            }
        }

        /// <summary>
        /// Offers two buttons whose values are true and false; closing the alert gives null. Only
        /// the true value continues: the shell opens the firmware folder, using the subfolder for
        /// the sensor's device type when it exists and the base folder otherwise.
        /// </summary>
        private void ShowAlertForIncompatibleSensors(BaseSensorDescriptor descriptor)
        {
            AlertWindowViewModel warningViewModel = new AlertWindowViewModel(false);
            warningViewModel.Buttons.Clear();
            warningViewModel.Buttons.Add(TextKey.Incompatible_Sensor_Message_Button, true);
            warningViewModel.Buttons.Add(TextKey.Cancel, false);
            warningViewModel.Body.Add(TextKey.Incompatible_Sensor_Message_Body);
            warningViewModel.HeaderText = TextKey.Incompatible_Sensor_Message_Header;

            object param = AlertWindowViewModel.Show(warningViewModel);

            if (param == null || (param is bool && (bool)param == false))
            {
                //the user clicked on the cancel button
                return;
            }

            //firmware path for .iv6 file.
            string dirFirmwarePath = SensorPaths.iVuFirmwarePath;

            //get the series id of the file to be directed to specific location
            var deviceTypeDir = (descriptor as SensorDescriptor).GetDeviceTypeDir();
            var dir = Path.Combine(dirFirmwarePath, deviceTypeDir);

            if (Directory.Exists(dir))
                dirFirmwarePath = dir;

            var startInfo = new ProcessStartInfo()
            {
                FileName = dirFirmwarePath,
                UseShellExecute = true,
                Verb = "open"
            };
            Process.Start(startInfo);
        }

        /// <summary>
        /// Created once and cached. Execute asks the close-interrupt manager for pending warnings.
        /// With none it disconnects at once; otherwise the interrupt dialog runs the disconnect as
        /// its continuation. CanExecute is taken from the confirmed command.
        /// </summary>
        public DelegateCommand<BaseSensorDescriptor> SensorDisconnectCommand
        {
            get
            {
                if (_SensorDisconnectCommand == null)
                {
                    _SensorDisconnectCommand = new DelegateCommand<BaseSensorDescriptor>(
                        (descriptor) =>
                        {
                            var queriedWarns = CloseInterruptManager.ConnectionInstance.QueryWarnings();
                            if (queriedWarns.Count == 0)
                            {
                                SensorDisconnectConfirmedCommand.Execute(descriptor);
                            }
                            else
                            {
                                MainWindowViewModel.CloseInterruptDialogShow(queriedWarns, () =>
                                    {
                                        SensorDisconnectConfirmedCommand.Execute(descriptor);
                                    });
                            }
                        },
                        (descriptor) =>
                        {
                            return SensorDisconnectConfirmedCommand.CanExecute(descriptor);
                        });
                }
                return _SensorDisconnectCommand;
            }
        }

        /// <summary>
        /// Disconnect Sensor. This function is only used for booting other VisiSensor while current sensor
        /// is in use.
        /// </summary>
        public void DisconnectSensor(BaseSensorDescriptor descriptor)
        {
            // Same warning check as SensorDisconnectCommand, callable without going through a
            // command.
            var queriedWarns = CloseInterruptManager.ConnectionInstance.QueryWarnings();
            if (queriedWarns.Count == 0)
            {
                SensorDisconnectConfirmedCommand.Execute(descriptor);
            }
            else
            {
                MainWindowViewModel.CloseInterruptDialogShow(queriedWarns, () =>
                {
                    SensorDisconnectConfirmedCommand.Execute(descriptor);
                });
            }
        }

        /// <summary>
        /// Accepts only an EmulatorDescriptor. Any other parameter, including other descriptor
        /// types, yields false before the confirmed command is asked.
        /// </summary>
        public bool SensorDisconnectCommand_CanExecute(object param)
        {
            var descriptor = param as EmulatorDescriptor;
            if (descriptor == null)
            {
                return false;
            }

            return SensorDisconnectConfirmedCommand.CanExecute(descriptor);
        }

        private DelegateCommand<BaseSensorDescriptor> _SensorDisconnectCommand;

        /// <summary>
        /// Execute publishes DisconnectSensorEvent with null, whatever descriptor was passed.
        /// CanExecute is false without a session service. With a null descriptor it is true
        /// whenever the session is started. Otherwise the descriptor must equal the session
        /// sensor's descriptor, or the active descriptor while no sensor exists yet.
        /// </summary>
        public DelegateCommand<BaseSensorDescriptor> SensorDisconnectConfirmedCommand
        {
            get
            {
                if (_SensorDisconnectConfirmedCommand == null)
                {
                    _SensorDisconnectConfirmedCommand = new DelegateCommand<BaseSensorDescriptor>(
                        (sensorToDisconnect) =>
                        {
                            _aggregator.GetEvent<DisconnectSensorEvent>().Publish(null);
                        },
                        (sensorToDisconnect) =>
                        {
                            var ss = ApplicationService.Instance.SensorSessionService;
                            if (ss != null)
                            {
                                if (sensorToDisconnect == null)
                                {
                                    return ss.ServiceState == ServiceStateType.Started;
                                }
                                var descriptor = (BaseSensorDescriptor)sensorToDisconnect;
                                var sensor = ss.Sensor;
                                return ((sensor == null ? ss.ActiveDescriptor : sensor.Descriptor) == descriptor &&
                                    ss.ServiceState == ServiceStateType.Started);
                            }
                            else
                            {
                                return false;
                            }
                        });
                    // Hooked once, when the command is first created and only if the session
                    // service exists then. CanExecute is re-queried whenever the active descriptor
                    // or the service state changes.
                    if (ApplicationService.Instance.SensorSessionService != null)
                    {
                        ApplicationService.Instance.SensorSessionService.PropertyChanged +=
                            (s, e) =>
                            {
                                switch (e.PropertyName)
                                {
                                    case "ActiveDescriptor":
                                    case "ServiceState":
                                        SessionService ss = ApplicationService.Instance.SensorSessionService;
                                        Log.DebugFormat("SensorSession.{0}.{1}", ss.ServiceState, ss.ActiveDescriptor);
                                        _SensorDisconnectConfirmedCommand.RaiseCanExecuteChanged();
                                        break;
                                }
                            };
                    }
                }
                return _SensorDisconnectConfirmedCommand;
            }
        }
        private DelegateCommand<BaseSensorDescriptor> _SensorDisconnectConfirmedCommand;

        /// <summary>
        /// Shows the login dialog in discovery-bypass mode with optional error markers and
        /// prefilled entries; cancelling ends the attempt. On OK it resets the shared login state,
        /// which stops any running timer. It then stores the entered credentials and the
        /// LOGIN_CHANGE_SENSOR_PROPERTIES id, sends the UDP login and starts the retry timer.
        /// ActivelyWaiting is set last, after the send.
        /// </summary>
        private void PerformLoginUserWithDiscovery(SensorDescriptor descriptor, bool usernameErr, bool passwordErr, String username, String password)
        {

            LoginWindowVM = new BannerLoginWindowVM();
            LoginWindowVM.IsDiscoveryBypass = true;
            LoginWindowVM.ShowPasswordError = passwordErr;
            LoginWindowVM.ShowUserNameError = usernameErr;
            if (!String.IsNullOrEmpty(username))
            {
                LoginWindowVM.UserName = username;
            }
            if (!String.IsNullOrEmpty(password))
            {
                LoginWindowVM.PasswordValue = password;
            }
            if (!BannerLoginWindowVM.Show(LoginWindowVM))
            {
                return;
            }
           
            PopUpHelper.BlurParent();
            _currentLoginStatus.reset();
            
            _currentLoginStatus.Descriptor = descriptor;
            _currentLoginStatus.Username = LoginWindowVM.UserName;
            _currentLoginStatus.Password = LoginWindowVM.PasswordValue;
            _currentLoginStatus.RequestId = (uint)LoginFunctionId.LOGIN_CHANGE_SENSOR_PROPERTIES;
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.UserLoginViaUDP(_currentLoginStatus.Descriptor, _currentLoginStatus.Username, _currentLoginStatus.Password, _currentLoginStatus.RequestId);
            _currentLoginStatus.StartTimer();
            _currentLoginStatus.ActivelyWaiting = true;
        }

        /// <summary>
        /// Secured sensors go through the UDP login, which opens the edit dialog when access is
        /// allowed. For the sensor of the active VE session, the settings page's edit command is
        /// used when every link of that chain exists. In all other cases the edit dialog opens
        /// modally here.
        /// </summary>
        public DelegateCommand<SensorDescriptor> SensorEditDialogCommand
        {
            get
            {
                return new DelegateCommand<SensorDescriptor>((descriptor) =>
                {
                    if (descriptor == null)
                    {
                        return;
                    }

                    if (descriptor.SecurityEnabled)
                    {
                        //disable while the password dialog open
                        PopUpHelper.BlurParent();
                        PerformLoginUserWithDiscovery(descriptor, false, false, null, null);
                    }
                    else
                    {
                        if (descriptor == ApplicationService.Instance.VESensorSessionService.ActiveDescriptor)
                        {
                            if (_mainWindowViewModel != null)
                            {
                                if (_mainWindowViewModel.SystemSettingsVM != null)
                                {
                                    if (_mainWindowViewModel.SystemSettingsVM.SensorInformation != null)
                                    {
                                        if (_mainWindowViewModel.SystemSettingsVM.SensorInformation.EditDialogCommand != null)
                                        {
                                            _mainWindowViewModel.SystemSettingsVM.SensorInformation.EditDialogCommand.Execute(null);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        //disable while non IV-Q6/IV-G5 due to password
                        PopUpHelper.BlurParent();
                        SensorEditDialogViewModel viewModel = new SensorEditDialogViewModel(descriptor);

                        SensorEditDialogView view = new SensorEditDialogView();

                        view.Owner = Application.Current.MainWindow;
                        view.Language = Application.Current.MainWindow.Language;
                        view.DataContext = viewModel;

                        view.Owner = System.Windows.Application.Current.MainWindow;
                        view.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        view.ShowDialog();
                        //enable everything at the end
                        PopUpHelper.UnBlurParent();


                    }
                },
                (arg) =>
                {
                    // Disabled during a firmware update, for non-descriptors, before any reply
                    // packet has been heard, and in the listed connection states. Every other
                    // state allows editing.
                    SensorDescriptor sd = arg as SensorDescriptor;
                    if (_mainWindowViewModel.ShowProgressMeter) //disable edit while a firmware update is in progress
                        return false;
                    if (sd == null)
                        return false;

                    if (sd.LastReplyPacket == null) // this shouldn't be necessary but checking as it is (because of naming of symantics)
                        return false;

                    switch (sd.ConnectionState) //check connection state instead only connected # 34
                    {
                        case ConnectionStateType.UnknownMAC:
                        case ConnectionStateType.UnknownIPAddress:      //we haven't heard the VGA broadcast from this sensor YET - #41 if booting up
                        case ConnectionStateType.Connecting:
                        case ConnectionStateType.NotConnectedToNetwork:
                        case ConnectionStateType.UserStoppedConnection:
                            return false;
                    }
                    return true;
                });
            }
        }

        private SensorFavoriteGroupViewModel _SelectedFavoriteGroup;

        /// <summary>
        /// Set by the view, by AddFavoriteGroup, and by FavoriteGroups_CollectionChanged when the
        /// selected group disappears.
        /// </summary>
        public SensorFavoriteGroupViewModel SelectedFavoriteGroup
        {
            get { return _SelectedFavoriteGroup; }
            set { this.Set(ref _SelectedFavoriteGroup, value, "SelectedFavoriteGroup"); }
        }

        /// <summary>
        /// Turns the text parameter of the IP and favorite commands into a descriptor. It returns
        /// null for a non-string, unparsable or invalid address. Otherwise it returns an active
        /// sensor with that address, then the first favorite with it, and failing both a new
        /// NotConnected VE-series descriptor. That descriptor is created anew on each call, so
        /// CanExecute and Execute get different instances for an unknown address.
        /// </summary>
        private SensorDescriptor GetSensor(object ipAddressString)
        {
            IPv4Address sensorIPAddress;

            if (!IPv4Address.TryParse(ipAddressString as string, out sensorIPAddress))
            {
                return null;
            }

            if (!IPv4Address.IsIPAddressValid(sensorIPAddress))
            {
                return null;
            }

            SensorDescriptor sensor = Sensors.FirstOrDefault(s => s.IPAddress == sensorIPAddress);

            if (sensor != null)
            {
                return sensor;
            }

            foreach (SensorFavoriteGroupViewModel favoriteGroup in FavoriteGroups)
            {
                sensor = favoriteGroup.Sensors.FirstOrDefault(s => s.IPAddress == sensorIPAddress);

                if (sensor != null)
                {
                    return sensor;
                }
            }

            sensor = new SensorDescriptor();
            sensor.IPAddress = sensorIPAddress;
            sensor.ConnectionState = ConnectionStateType.NotConnected;
            sensor.SeriesID = ProductFamily.BANNER_SENSOR_SERIES_VE;


            return sensor;
        }

        /// <summary>
        /// The add action makes the resolved descriptor ManualIPAddrSensor and moves the
        /// PropertyChanged hook from the previous one, so only one such sensor is watched.
        /// </summary>
        private DelegateCommand<string> CreateAddFavoriteCommand(ICommand command)
        {
            return CreateAddCommand(command,
                (descriptor) =>
                {
                    if (ManualIPAddrSensor != null)
                    {
                        ManualIPAddrSensor.PropertyChanged -= ManualIPSensor_PropertyChanged;
                    }

                    ManualIPAddrSensor = descriptor;
                    ManualIPAddrSensor.PropertyChanged += ManualIPSensor_PropertyChanged;
                }
                );
        }

        /// <summary>
        /// Last sensor resolved by an IP or favorite command; null until one has run.
        /// </summary>
        public SensorDescriptor ManualIPAddrSensor
        {
            get;
            private set;
        }

        /// <summary>
        /// Same add action as CreateAddFavoriteCommand, for commands fed from the IP address box.
        /// </summary>
        private DelegateCommand<string> CreateAddManualIPCommand(ICommand command)
        {
            return CreateAddCommand(command,
                (descriptor) =>
                {
                    if (ManualIPAddrSensor != null)
                    {
                        ManualIPAddrSensor.PropertyChanged -= ManualIPSensor_PropertyChanged;
                    }

                    ManualIPAddrSensor = descriptor;
                    ManualIPAddrSensor.PropertyChanged += ManualIPSensor_PropertyChanged;
                }
                );
        }

        /// <summary>
        /// Compares by IP address, not by identity, so a second descriptor with the same address is
        /// not added.
        /// </summary>
        private static void AddUnlessPresent(IList<SensorDescriptor> list, SensorDescriptor descriptor)
        {
            bool found = list.Any(s => s.IPAddress == descriptor.IPAddress);
            if (!found)
            {
                list.Add(descriptor);
            }
        }

        /// <summary>
        /// Wraps a descriptor command in one that takes a string. The predicate and the execute
        /// action both resolve the string through GetSensor. Execute runs addAction before the
        /// target, so the PropertyChanged hook is attached before the target command starts
        /// anything.
        /// </summary>
        private DelegateCommand<string> CreateAddCommand(ICommand command, Action<SensorDescriptor> addAction)
        {
            Predicate<object> CanExecutePredicate = (param) =>
                {
                    var descriptor = GetSensor(param);
                    if (descriptor == null)
                    {
                        return false;
                    }
                    return command.CanExecute(descriptor);
                };

            return new DelegateCommand<string>(
                (param) =>
                {
                    var descriptor = GetSensor(param);
                    if (descriptor == null)
                    {
                        return;
                    }

                    addAction.Invoke(descriptor);

                    command.Execute(descriptor);
                },
                CanExecutePredicate);
        }

        public DelegateCommand<string> SensorStartIPCommand
        {
            get;
            private set;
        }

        public DelegateCommand<string> SensorStartFavoriteCommand
        {
            get;
            private set;
        }

        public DelegateCommand<string> BackupRestoreViaIPCommand
        {
            get;
            private set;
        }

        public DelegateCommand<string> BackupRestoreFavoriteCommand
        {
            get;
            private set;
        }

        public DelegateCommand<string> FirmwareUpdateIPCommand
        {
            get;
            private set;
        }

        public DelegateCommand<string> FirmwareUpdateFavoriteCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Removes the sensor from the active list only; the discovery service's collection still
        /// holds it.
        /// </summary>
        public DelegateCommand<SensorDescriptor> RemoveSensorCommand
        {
            get
            {
                return new DelegateCommand<SensorDescriptor>(
                     (descriptor) =>
                     {
                         _activeSensors.Remove(descriptor);
                     });
            }
        }

        /// <summary>
        /// Asks the discovery service to refresh; new sensors then arrive through
        /// DiscoveredSensors_CollectionChanged.
        /// </summary>
        public DelegateCommand RefreshSensorsCommand
        {
            get
            {
                return new DelegateCommand(
                     (param) =>
                     {
                         RefreshSensorList();
                     });
            }
        }

        public DelegateCommand AddFavoriteGroupCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Picks the lowest free number from 1 upward. With Group 1 and Group 3 present, idx 1 is
        /// taken and 2 is free, so Group 2 is added. The new group is last in the collection and
        /// becomes selected.
        /// </summary>
        private void AddFavoriteGroup()
        {
            string name;
            int idx = 0;
            do
            {
                idx++;
                name = "Group " + idx;
            } while (_favoriteGroups.Any(group => group.Name == name));

            _favoriteGroups.Add(new SensorFavoriteGroup(name));

            SelectedFavoriteGroup = FavoriteGroups.LastOrDefault();
        }

        /// <summary>
        /// Marshals to the UI thread asynchronously, so the handling always runs there whatever
        /// thread raised the event. The first change clears Searching. Only adds are processed:
        /// each new sensor joins the active list and replaces matching favorites, and other actions
        /// are logged as errors.
        /// </summary>
        void DiscoveredSensors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Searching = false;
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (SensorDescriptor d in e.NewItems.OfType<SensorDescriptor>())
                        {
                            _activeSensors.Add(d);
                            ReplaceSensorInFavorites(d);
                        }
                        break;
                    default:
                        Log.Error("only add event is set up to be handled in discovered sensors collection");
                        break;
                }
                NotifyPropertyChanged("Sensors");
            });
        }


        /// <summary>
        /// Replaces every favorite slot whose MAC address DoesMatch the new sensor with that
        /// instance, so favorites and the active list share the same object. All groups are
        /// scanned, so a sensor saved in two groups is replaced in both.
        /// </summary>
        private void ReplaceSensorInFavorites(SensorDescriptor newSensor)
        {
            foreach (SensorFavoriteGroup group in _favoriteGroups)
            {
                for (int i = 0; i < group.Sensors.Count; i++)
                {
                    if (group.Sensors[i].MACAddress.DoesMatch(newSensor.MACAddress))
                    {
                        group.Sensors[i] = newSensor;
                    }
                }
            }
        }
        /// <summary>
        /// Only triggers the discovery service; results come back through the collection-changed
        /// handler.
        /// </summary>
        private void RefreshSensorList()
        {
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.ForceRefresh();
        }
        /// <summary>
        /// Stops the retry timer and detaches its tick, disposes the auto-save and the network
        /// neighborhood view model, and removes the handlers the constructor added to the
        /// application services and to RuntimeError.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            IsSensorConnected = false;
            _favoriteAutoSave.Dispose();
            if (_LoginRetryTimer != null)
            {
                _LoginRetryTimer.Tick -= _LoginRetryTimer_Tick;
                _LoginRetryTimer.Stop();
            }

            if (_networkNeighborhoodViewModel != null)
            {
                _networkNeighborhoodViewModel.Dispose();
            }

            ApplicationService.Instance.VESensorSessionService.LiveDeviceStatusService.KickoffEvent -= OnLiveDeviceStatusServiceKickoffEvent;
            ApplicationService.Instance.SensorNeighborhoodDiscoveryService.LoginResponseReceived -= SensorNeighborhoodDiscoveryService_LoginResponseReceived;

            ApplicationService.Instance.LoginSuccess -= ApplicationService_LoginSuccess_EventHandler;
            ApplicationService.Instance.LoginRequired -= ApplicationService_LoginRequired_EventHandler;
            ApplicationService.Instance.ConnectionSuccess -= ApplicationService_ConnectionSuccess_EventHandler;

            RuntimeError.Created -= RuntimeError_Created;
        }
    }
}
