using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;

namespace BelveTor.Services
{
    /// <summary>
    /// The sensor's live status as its device status channel last reported it, as UTF-8
    /// "name=value" lines: the loaded inspection's slot and CRC and the count of changes to its
    /// inspection directory.
    /// </summary>
    public class DeviceStatus : INotifyPropertyChanged
    {
        public const string ACTIVE_INSPECTION_SLOT_NUMBER = "Sensor.Inspection.Inputs.Number";
        public const string ACTIVE_INSPECTION_CRC = "Sensor.Inspection.CRC";
        public const string INSPECTION_DIRECTORY_CHANGE_COUNT = "Sensor.System.ProductChange.DirectoryChangeCount";

        public event PropertyChangedEventHandler PropertyChanged;

        public uint ActiveInspectionSlotNumber { get; private set; }

        public uint ActiveInspectionCRC { get; private set; }

        public uint InspectionDirectoryChangeCount { get; private set; }

        /// <summary>
        /// Reads one status update; each field that changed raises PropertyChanged.
        /// </summary>
        public void Update(BinaryReader reader, int lengthBytes)
        {
            Dictionary<string, string> status = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(reader.ReadBytes(lengthBytes)).Split('\n'))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                {
                    status[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
            uint slotNumber = Field(status, ACTIVE_INSPECTION_SLOT_NUMBER);
            uint crc = Field(status, ACTIVE_INSPECTION_CRC);
            uint directoryChangeCount = Field(status, INSPECTION_DIRECTORY_CHANGE_COUNT);
            if (slotNumber != ActiveInspectionSlotNumber)
            {
                ActiveInspectionSlotNumber = slotNumber;
                FirePropertyChanged("ActiveInspectionSlotNumber");
            }
            if (crc != ActiveInspectionCRC)
            {
                ActiveInspectionCRC = crc;
                FirePropertyChanged("ActiveInspectionCRC");
            }
            if (directoryChangeCount != InspectionDirectoryChangeCount)
            {
                InspectionDirectoryChangeCount = directoryChangeCount;
                FirePropertyChanged("InspectionDirectoryChangeCount");
            }
        }

        private static uint Field(Dictionary<string, string> status, string name)
        {
            string text;
            uint value;
            return status.TryGetValue(name, out text) && uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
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
