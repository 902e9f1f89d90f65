using System;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// A service receiving captured inspections on one of the sensor's capture channels. Each
    /// packet is copied into its own CapturedInspection, handed to OnInspectionCaptured, and the
    /// frame is released back to the sensor before the next packet is received.
    /// </summary>
    public abstract class CaptureServiceBase : PortServiceBase<SensorCapturePort>
    {
        private readonly ReceiveBuffer _ReceiveBuffer = new ReceiveBuffer(SensorPortConstants.CAPTURED_INSPECTION_PORT_RX_BUFFER_SIZE);

        protected CaptureServiceBase(string serviceName, PublishACKPortChannels scopeChannels, Func<int> portNumber)
            : base(serviceName, new SensorCapturePort(serviceName, ErrorLocationType.SCOPE_APP, scopeChannels,
                                                      SensorPortConstants.CAPTURED_INSPECTION_PORT_TX_BUFFER_SIZE,
                                                      SensorPortConstants.CAPTURED_INSPECTION_PORT_RX_BUFFER_SIZE), portNumber)
        {
            _Port.CaptureEvent += OnCaptureEvent;
        }

        protected override void OnConnected()
        {
            _Port.BeginReceive(_ReceiveBuffer);
        }

        private void OnCaptureEvent(object sender, CapturePortEventArgs e)
        {
            // An aborted publish or preview ends with its header alone: it comes with no buffer.
            int bytesReceived = e.ReceiveBuffer == null ? 0 : e.ReceiveBuffer.BytesReceived;
            CapturedInspection inspection = new CapturedInspection(bytesReceived);
            inspection.StandardExportHeader.CopyFrom(e.StandardExportHeader);

            if (e.StandardExportHeader.PayloadInfo.SizeBytes > 0)
            {
                inspection.RXBuffer.Prepare(bytesReceived);
                Array.Copy(e.ReceiveBuffer.Buffer, inspection.RXBuffer.Buffer, bytesReceived);
                inspection.RXBuffer.BytesReceived = bytesReceived;
                inspection.Parse();
                inspection.UpdateCapturedImageBuffers(Convert.ToInt32(SensorSessionService.CAPTURED_IMAGE_OBJECT_ID));
                _Port.SendReleaseFrame(inspection.FrameNumber);
            }
            // The next packet is received once this one is handed on, so inspections arrive in order.
            OnInspectionCaptured(inspection);
            _Port.BeginReceive(_ReceiveBuffer);
        }

        /// <summary>
        /// Called on the port's thread for each received packet.
        /// </summary>
        protected abstract void OnInspectionCaptured(CapturedInspection inspection);

        protected static void Fire(EventHandler handler, object sender)
        {
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
    }
}
