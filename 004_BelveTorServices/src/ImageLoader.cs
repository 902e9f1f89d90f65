namespace BelveTor.Services
{
    /// <summary>
    /// Feeds an emulator, which has no camera, with images: a trigger sends the images last
    /// pushed to the sensor again.
    /// </summary>
    public class ImageLoader
    {
        private readonly SensorSessionService _SensorSessionService;
        private readonly MaintenanceService _MaintenanceService;

        public ImageLoader(SensorSessionService sensorSessionService, MaintenanceService maintenanceService)
        {
            _SensorSessionService = sensorSessionService;
            _MaintenanceService = maintenanceService;
        }

        /// <summary>
        /// The image files to send on a trigger.
        /// </summary>
        public string[] ImageFileNames { get; set; }

        public void Trigger(bool validateRequired)
        {
            if (ImageFileNames != null && ImageFileNames.Length > 0)
            {
                _SensorSessionService.PushImagesToSensor(ImageFileNames, validateRequired);
            }
            else
            {
                _MaintenanceService.FireEvent_ImageSnapSentCompleted();
            }
        }
    }
}
