using System;
using System.IO;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.ViewModel;

namespace BelveTor.Emulator.ViewModel
{
    /// <summary>
    /// One inspection file (.idb, as InspectionManagementViewModel.TransferToPC writes it) in the
    /// emulator's inspection folder: the inspection's name on the sensor, the slot it was saved
    /// for, and its inspection bytes. A file that does not read as an inspection file (yet: it may
    /// still be being written) is not valid until a refresh reads it.
    /// </summary>
    public class InspectionFileViewModel : ViewModelBase
    {
        private readonly FileInfo _FileInfo;
        private bool _IsValid;
        private int _SlotNumber;
        private DateTime _LastModified;

        public InspectionFileViewModel(FileInfo fileInfo)
        {
            _FileInfo = fileInfo;
            RefreshInfo();
        }

        public FileInfo FileInfo
        {
            get { return _FileInfo; }
        }

        /// <summary>
        /// The name the inspection takes on the sensor: the file name without its extension.
        /// </summary>
        public static string NameOnSensorCalculation(FileInfo fileInfo)
        {
            return Path.GetFileNameWithoutExtension(fileInfo.Name);
        }

        public string Name
        {
            get { return NameOnSensorCalculation(_FileInfo); }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            private set { Set(ref _IsValid, value); }
        }

        public int SlotNumber
        {
            get { return _SlotNumber; }
            private set { Set(ref _SlotNumber, value); }
        }

        public DateTime LastModified
        {
            get { return _LastModified; }
            private set { Set(ref _LastModified, value); }
        }

        /// <summary>
        /// Reads the file again: valid when it is an inspection file holding an inspection.
        /// </summary>
        public void RefreshInfo()
        {
            _FileInfo.Refresh();
            LastModified = _FileInfo.LastWriteTime;
            try
            {
                TOCDataSet file = Read();
                if (file.Header.OverallPayloadType == PayloadType.PCC && file[PayloadType.Inspection] != null)
                {
                    SlotNumber = file.TypedPayload<int>(PayloadType.PCCSlotNumber);
                    IsValid = true;
                    return;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
            }
            IsValid = false;
        }

        public byte[] GetInspectionBuffer()
        {
            return Read()[PayloadType.Inspection];
        }

        private TOCDataSet Read()
        {
            using (FileStream stream = _FileInfo.OpenRead())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                return TOCDataSet.Read(reader);
            }
        }
    }
}
