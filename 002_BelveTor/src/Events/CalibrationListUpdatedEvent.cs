using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.Events
{
    /// <summary>
    /// Published when the camera tool's calibrations change: the calibration slots and whether
    /// calibrated units are in use.
    /// </summary>
    public class CalibrationListUpdatedEvent : PubSubEvent<CalibrationListUpdatedEventInfo>
    {
    }
}
