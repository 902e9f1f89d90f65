namespace BelveTor.Model.MemoryCore.Payloads
{
    /// <summary>
    /// What a payload of a TOC file holds, and (as the header's overall type) what the file is.
    /// </summary>
    public enum PayloadType : uint
    {
        INSPECTION_IMG_CAPT = 1,

        // Overall types
        PCC = 0x100,
        FileFramework = 0x101,
        BackupDownload = 0x102,
        FirmwarePackage = 0x103,

        // Entries
        CRC = 0x200,
        PCCSlotNumber = 0x201,
        SensorInfo = 0x202,
        PCInfo = 0x203,
        CapturePCInfo = 0x204,
        SavePCInfo = 0x205,
        SensorDictionaryUniqueId = 0x206,
        SensorLayoutDictionaryUniqueId = 0x207,
        Inspection = 0x208,
        DictionaryId = 0x209,
        LayoutId = 0x20A,
        DictionaryZip = 0x20B,
        LayoutZip = 0x20C,
        SingleInspection = 0x20D,
        InspectionFolderIndex = 0x20E,
        RechunkInspection = 0x20F,
        FirmwareManifest = 0x210,
        FirmwareImage = 0x211,
    }
}
