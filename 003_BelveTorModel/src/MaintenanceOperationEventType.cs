namespace BelveTor.Model
{
    /// <summary>
    /// Outcome of a maintenance transfer (inspection upload, settings upload) as the sensor
    /// reports it.
    /// </summary>
    public enum MaintenanceOperationEventType
    {
        UploadProfileComplete,
        InspectionOverwriteWarning,
        InsufficentSensorStorage,
        InvalidSensorStorage,
        SecondaryStorageNotAvailable,
        SoftwareRevisionIncompatible,
        UploadFileCorrupted,
        InternalIncompatibleInspectionFound,
        CharacterLimitationWarning,
    }
}
