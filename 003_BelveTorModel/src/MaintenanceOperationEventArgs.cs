using System;

namespace BelveTor.Model
{
    /// <summary>
    /// The sensor's answer to a maintenance transfer: the code of its export header (for a
    /// firmware update, the verdict on the file's manifest).
    /// </summary>
    public class MaintenanceOperationEventArgs : EventArgs
    {
        public MaintenanceOperationEventArgs(ushort exportHeaderType)
        {
            ExportHeaderType = exportHeaderType;
        }

        public ushort ExportHeaderType { get; private set; }
    }
}
