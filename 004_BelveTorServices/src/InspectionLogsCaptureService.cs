/*
 * Collects the inspection logs that arrive on the inspection-logs capture channel and tracks a
 * publish's progress for bound views. BeginPublish comes first: it empties the list, clears the
 * abort flag, records the expected count and sets the state. Each captured log then either marks
 * the publish aborted or is stored, announced through NewItem and counted until the expected
 * number is reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;
using Utils;

namespace BelveTor.Services
{
    /// <summary>
    /// Receives the inspection logs the sensor publishes, until it has sent the number expected or
    /// reports the publishing aborted.
    /// </summary>
    public class InspectionLogsCaptureService : CaptureServiceBase, INotifyPropertyChanged
    {
        private readonly List<CapturedInspection> _InspectionLogs = new List<CapturedInspection>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<NewItemEventArgs<CapturedInspection>> NewItem;

        public InspectionLogsCaptureService()
            : base("Inspection Logs Capture", Scope.InspectionLogsCaptureChannel, () => ServicePortAssignments.InspectionLogsCaptureChannel)
        {
        }

        public int ReceivedCount
        {
            get { lock (_InspectionLogs) { return _InspectionLogs.Count; } }
        }

        public bool IsPublishAborted { get; private set; }

        public int ExpectedCount { get; private set; }

        public ItemSourceProgressState CaptureState { get; private set; }

        /// <summary>
        /// A publishing of the given number of logs begins.
        /// </summary>
        public void BeginPublish(int expectedCount)
        {
            lock (_InspectionLogs)
            {
                _InspectionLogs.Clear();
            }
            IsPublishAborted = false;
            ExpectedCount = expectedCount;
            FirePropertyChanged("ExpectedCount");
            FirePropertyChanged("ReceivedCount");
            // A count of zero or less is complete at once, so a view doesn't wait for logs that
            // will never be counted.
            SetCaptureState(expectedCount > 0 ? ItemSourceProgressState.Started : ItemSourceProgressState.Completed);
        }

        private void SetCaptureState(ItemSourceProgressState state)
        {
            CaptureState = state;
            FirePropertyChanged("CaptureState");
        }

        protected override void OnInspectionCaptured(CapturedInspection inspection)
        {
            // An abort marker is not a log: it isn't stored or counted, and the state moves to
            // Paused, which the completion check below never leaves.
            if (inspection.StandardExportHeader.PayloadType == StandardExportHeader.PAYLOAD_TYPE_PUBLISH_LOG_ABORTED)
            {
                IsPublishAborted = true;
                FirePropertyChanged("IsPublishAborted");
                SetCaptureState(ItemSourceProgressState.Paused);
                return;
            }
            int received;
            // The count is read under the same lock as the add, so the check below uses this log's
            // own position, e.g. the third of three gives 3.
            lock (_InspectionLogs)
            {
                _InspectionLogs.Add(inspection);
                received = _InspectionLogs.Count;
            }
            var handler = NewItem;
            if (handler != null)
            {
                handler(this, new NewItemEventArgs<CapturedInspection>(inspection));
            }
            FirePropertyChanged("ReceivedCount");
            // Only Started moves to Completed; logs arriving after completion or an abort are
            // still stored and announced but change no state.
            if (CaptureState == ItemSourceProgressState.Started && received >= ExpectedCount)
            {
                SetCaptureState(ItemSourceProgressState.Completed);
            }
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
