using System.Collections.Generic;
using System.ComponentModel;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// Receives the inspection logs the sensor publishes, until it reports the publishing
    /// aborted.
    /// </summary>
    public class InspectionLogsCaptureService : CaptureServiceBase, INotifyPropertyChanged
    {
        private readonly List<CapturedInspection> _InspectionLogs = new List<CapturedInspection>();

        public event PropertyChangedEventHandler PropertyChanged;

        public InspectionLogsCaptureService()
            : base("Inspection Logs Capture", Scope.InspectionLogsCaptureChannel, () => ServicePortAssignments.InspectionLogsCaptureChannel)
        {
        }

        public int ReceivedCount
        {
            get { lock (_InspectionLogs) { return _InspectionLogs.Count; } }
        }

        public bool IsPublishAborted { get; private set; }

        protected override void OnInspectionCaptured(CapturedInspection inspection)
        {
            if (inspection.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_ABORTED)
            {
                IsPublishAborted = true;
                FirePropertyChanged("IsPublishAborted");
                return;
            }
            lock (_InspectionLogs)
            {
                _InspectionLogs.Add(inspection);
            }
            FirePropertyChanged("ReceivedCount");
        }

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
