/*
 * Sorts each packet from the sensor's background-inspection capture channel by the payload type in
 * its export header. A preview-aborted or teach-aborted type raises the matching abort event, and
 * the combined type raises both, preview first; none of these replaces BackgroundInspection. Any
 * other payload is stored as BackgroundInspection before BackgroundInspectionReceived is raised,
 * so handlers read the new inspection, which stays until the next packet that is not an abort.
 */
using System;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// Receives the inspections the sensor runs in the background (previews and teaches), and
    /// the sensor's notices that one of them was aborted.
    /// </summary>
    public class BackgroundInspectionCaptureService : CaptureServiceBase
    {
        public event EventHandler BackgroundInspectionReceived;
        public event EventHandler BackgroundPreviewAborted;
        public event EventHandler BackgroundTeachAborted;

        public BackgroundInspectionCaptureService()
            : base("Background Inspection Capture", Scope.BackgroundInspectionCaptureChannel,
                   () => ServicePortAssignments.BackgroundInspectionCaptureChannel)
        {
        }

        /// <summary>
        /// The last background inspection received.
        /// </summary>
        public CapturedInspection BackgroundInspection { get; private set; }

        protected override void OnInspectionCaptured(CapturedInspection inspection)
        {
            uint payloadType = inspection.StandardExportHeader.PayloadType;
            bool previewAborted = payloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_PREVIEW_ABORTED ||
                                  payloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED;
            bool teachAborted = payloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_TEACH_ABORTED ||
                                payloadType == StandardExportHeader.PAYLOAD_TYPE_BACKGROUND_BOTH_TEACH_AND_PREVIEW_ABORTED;
            if (previewAborted)
            {
                Fire(BackgroundPreviewAborted, this);
            }
            if (teachAborted)
            {
                Fire(BackgroundTeachAborted, this);
            }
            // Abort notices are kept out of this branch so that BackgroundInspection stays on the
            // last real inspection, since an abort packet carries only its header.
            if (!previewAborted && !teachAborted)
            {
                BackgroundInspection = inspection;
                Fire(BackgroundInspectionReceived, this);
            }
        }
    }
}
