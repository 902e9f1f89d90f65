namespace BelveTor.Services
{
    /// <summary>
    /// The TCP port of each of the sensor's channels; a sensor (or stand-in) listening on other
    /// ports is reached by setting them before the session starts.
    /// </summary>
    public static class ServicePortAssignments
    {
        public static int SensorDiscoveryDefaultPortNum { get; set; } = 32100;
        public static int AdminCommandChannel { get; set; } = 32101;
        public static int GUICommandChannel { get; set; } = 32102;
        public static int LiveDeviceStatusChannel { get; set; } = 32103;
        public static int ChangeSetChannel { get; set; } = 32104;
        public static int LiveInspectionCaptureChannel { get; set; } = 32105;
        public static int BackgroundInspectionCaptureChannel { get; set; } = 32106;
        public static int InspectionLogsCaptureChannel { get; set; } = 32107;
        public static int SystemDebugLogChannel { get; set; } = 32108;
        public static int MaintenanceChannel { get; set; } = 32109;
        public static int DiscoveryRedirectChannel { get; set; } = 32110;
        public static int SoftwareScopeChannel { get; set; } = 32111;
        public static int IEDiagnosticsChannel { get; set; } = 32112;
        public static int MemoryMonitorChannel { get; set; } = 32113;
    }
}
