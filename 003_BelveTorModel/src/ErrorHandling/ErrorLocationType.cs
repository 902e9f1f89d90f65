namespace BelveTor.Model.ErrorHandling
{
    /// <summary>
    /// Where a runtime error was raised: a port, a screen or the application.
    /// </summary>
    public enum ErrorLocationType
    {
        GUI,
        SCOPE_APP,
        FILE_IO,
        BackupRestoreLegacy,
        InspectionManagementViewModel,
        PORT_COMMAND_CHANNEL,
        PORT_LIVE_DEVICE_STATUS,
        PORT_CHANGE_SET_SYNCH,
        PORT_INSPECTION_CAPTURE,
    }
}
