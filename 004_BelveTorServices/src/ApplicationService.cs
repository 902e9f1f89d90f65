using System;
using System.Threading;
using System.Threading.Tasks;
using BelveTor.Model;

namespace BelveTor.Services
{
    /// <summary>
    /// The program's single set of services; the screens reach the sensor session through it.
    /// </summary>
    public class ApplicationService
    {
        private static readonly ApplicationService _Instance = new ApplicationService();
        private readonly SensorSessionService _SensorSessionService = new SensorSessionService();
        private readonly MaintenanceService _MaintenanceService = new MaintenanceService();
        private readonly Lazy<SensorNeighborhoodDiscoveryService> _SensorNeighborhoodDiscoveryService = new Lazy<SensorNeighborhoodDiscoveryService>(() => new SensorNeighborhoodDiscoveryService());
        private readonly Lazy<NetworkNeighborhoodDiscoveryService> _NetworkNeighborhoodDiscoveryService = new Lazy<NetworkNeighborhoodDiscoveryService>(() => new NetworkNeighborhoodDiscoveryService());
        private BaseSensorDescriptor _Descriptor;

        private ApplicationService()
        {
        }

        public static ApplicationService Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// The session with the connected sensor.
        /// </summary>
        public SensorSessionService VESensorSessionService
        {
            get { return _SensorSessionService; }
        }

        public SensorSessionService SensorSessionService
        {
            get { return _SensorSessionService; }
        }

        /// <summary>
        /// The sensors on the network; the search starts when it is first asked for.
        /// </summary>
        public SensorNeighborhoodDiscoveryService SensorNeighborhoodDiscoveryService
        {
            get { return _SensorNeighborhoodDiscoveryService.Value; }
        }

        /// <summary>
        /// The network adapters of this PC.
        /// </summary>
        public NetworkNeighborhoodDiscoveryService NetworkNeighborhoodDiscoveryService
        {
            get { return _NetworkNeighborhoodDiscoveryService.Value; }
        }

        /// <summary>
        /// The channel to a sensor outside its session: the login before it, backup and restore.
        /// </summary>
        public MaintenanceService MaintenanceService
        {
            get { return _MaintenanceService; }
        }

        /// <summary>
        /// Set while a sensor is reached only to be read (as a restore does): no login is asked.
        /// </summary>
        public bool SkipAutoLogin { get; set; }

        /// <summary>
        /// The sensor started on lets clients in only after a login (see AttemptLogin).
        /// </summary>
        public event EventHandler<BaseSensorDescriptor> LoginRequired;

        /// <summary>
        /// The sensor started on lets this client in: it needs no login or the login was accepted.
        /// </summary>
        public event EventHandler<BaseSensorDescriptor> LoginSuccess;

        /// <summary>
        /// The session started by StartSessionService runs.
        /// </summary>
        public event EventHandler<BaseSensorDescriptor> ConnectionSuccess;

        /// <summary>
        /// Opens the maintenance channel to the sensor; once it is connected, unless SkipAutoLogin
        /// is set, asks the sensor whether a login is needed and raises LoginRequired or
        /// LoginSuccess.
        /// </summary>
        public void StartService(BaseSensorDescriptor descriptor)
        {
            _Descriptor = descriptor;
            _MaintenanceService.StartService(descriptor);
            if (SkipAutoLogin)
                return;
            Task.Run(() =>
            {
                if (!SpinWait.SpinUntil(() => _MaintenanceService.ServiceState == ServiceStateType.SERVICE_RUNNING, SensorPortConstants.CONNECT_TIMED_OUT_MSEC))
                    return;
                EventHandler<BaseSensorDescriptor> outcome = _MaintenanceService.IsLoginRequired() ? LoginRequired : LoginSuccess;
                if (outcome != null)
                    outcome(this, descriptor);
            });
        }

        /// <summary>
        /// Logs the user in on the sensor started on; returns the sensor's UartResult code and the
        /// login's token.
        /// </summary>
        public uint AttemptLogin(string username, string password, ushort requestId, out uint token)
        {
            return (uint)_MaintenanceService.Login(username, password, out token);
        }

        /// <summary>
        /// Starts the session on the sensor logged in to; ConnectionSuccess follows if it comes to
        /// run.
        /// </summary>
        public void StartSessionService()
        {
            BaseSensorDescriptor descriptor = _Descriptor;
            EventHandler<SensorSessionServiceEventArgs> running = null;
            running = (sender, e) =>
            {
                if (e.ServiceState == ServiceStateType.SERVICE_STARTING)
                    return;
                _SensorSessionService.ServiceStateUpdated -= running;
                if (e.ServiceState == ServiceStateType.SERVICE_RUNNING)
                    ConnectionSuccess?.Invoke(this, descriptor);
            };
            _SensorSessionService.ServiceStateUpdated += running;
            _SensorSessionService.StartService(descriptor);
        }

        /// <summary>
        /// Closes the maintenance channel and stops the session, if either runs.
        /// </summary>
        public void StopService(bool isAborted = false)
        {
            StopMaintenanceService();
            _SensorSessionService.StopService(isAborted);
        }

        public void StopMaintenanceService()
        {
            _MaintenanceService.StopService();
        }
    }
}
