using BelveTor.Model;
using BelveTor.Services;

namespace BelveTor.InspectionLog.ViewModel
{
    /// <summary>
    /// A stored inspection log shown in place of the live sensor: the tools' values come from the
    /// log and are locked, and the log's own calibration (InspectionLog.CalibrationSettings)
    /// applies to them.
    /// </summary>
    public class InspectionLogViewModel : IInspectionNotifier
    {
        public InspectionLogViewModel(FilmstripItemViewModel inspectionLog, Sensor sensor, FeatureFlags featureFlags)
        {
            InspectionLog = inspectionLog;
            Sensor = sensor;
            FeatureFlags = featureFlags;
        }

        public FilmstripItemViewModel InspectionLog { get; private set; }

        public Sensor Sensor { get; private set; }

        public FeatureFlags FeatureFlags { get; private set; }
    }
}
