namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// The payload types of a backup's inspection files: the file's own type, then its entries
    /// (the slot the inspection came from, the computer that made the backup, the inspection).
    /// </summary>
    public static class PayloadCore
    {
        public const PayloadType BACKUP_DOWNLOAD = PayloadType.BackupDownload;
        public const PayloadType INDEX_INSPECTION_FOLDER = PayloadType.InspectionFolderIndex;
        public const PayloadType PCINFO = PayloadType.PCInfo;
        public const PayloadType RECHUNK_INSPECTION = PayloadType.RechunkInspection;
    }
}
