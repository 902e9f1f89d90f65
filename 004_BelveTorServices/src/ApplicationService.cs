namespace BelveTor.Services
{
    /// <summary>
    /// The program's single set of services; the screens reach the sensor session through it.
    /// </summary>
    public class ApplicationService
    {
        private static readonly ApplicationService _Instance = new ApplicationService();
        private readonly SensorSessionService _SensorSessionService = new SensorSessionService();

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
    }
}
