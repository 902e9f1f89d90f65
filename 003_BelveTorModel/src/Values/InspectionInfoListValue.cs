using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using BelveTor.Common.Collections;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The sensor's inspection directory: the slots that hold an inspection, with each one's CRC
    /// and name, one "slot:crc:name" line each.
    /// </summary>
    public class InspectionInfoListValue : DataValue<List<InspectionInfoListValue.VCITypeInspectionInfo>>
    {
        /// <summary>
        /// Slots from this number up hold calibration inspections; the slots below it hold the
        /// user's inspections.
        /// </summary>
        public const int CALIBRATION_INSPECTION_SLOT_MIN = 999;

        private readonly BulkObservableCollection<VCITypeInspectionInfo> _Items = new BulkObservableCollection<VCITypeInspectionInfo>();

        public InspectionInfoListValue(string textID) : base(textID)
        {
        }

        /// <summary>
        /// One inspection of the directory; the sensor's later reports of its slot update it in
        /// place.
        /// </summary>
        public class VCITypeInspectionInfo : INotifyPropertyChanged
        {
            private int _SlotNumber;
            private int _CRC;
            private string _Name;
            private bool _IsActive;

            public VCITypeInspectionInfo(int slotNumber, int crc, bool isActive, string name)
            {
                _SlotNumber = slotNumber;
                _CRC = crc;
                _IsActive = isActive;
                _Name = name;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public int SlotNumber
            {
                get { return _SlotNumber; }
                set { Set(ref _SlotNumber, value, "SlotNumber"); }
            }

            public int CRC
            {
                get { return _CRC; }
                set { Set(ref _CRC, value, "CRC"); }
            }

            /// <summary>
            /// The inspection the sensor runs now.
            /// </summary>
            public bool IsActive
            {
                get { return _IsActive; }
                set { Set(ref _IsActive, value, "IsActive"); }
            }

            public string Name
            {
                get { return _Name; }
                set { Set(ref _Name, value, "Name"); }
            }

            private void Set<T>(ref T field, T value, string propertyName)
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                    return;
                field = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// True while a user slot (below the calibration slots) is free.
        /// </summary>
        public bool SlotsAvailable
        {
            get { return GetActualValueStaticCopy().Count(i => i.SlotNumber < CALIBRATION_INSPECTION_SLOT_MIN) < CALIBRATION_INSPECTION_SLOT_MIN - 1; }
        }

        public override void SetValueFromServer(string text)
        {
            lock (_Items)
            {
                base.SetValueFromServer(text);
                // A slot still in use keeps its entry, updated in place; emptied slots leave, new
                // ones come.
                _Items.RemoveRange(_Items.Where(i => !ActualValue.Any(a => a.SlotNumber == i.SlotNumber)).ToList());
                foreach (VCITypeInspectionInfo item in _Items)
                {
                    VCITypeInspectionInfo reported = ActualValue.First(a => a.SlotNumber == item.SlotNumber);
                    item.CRC = reported.CRC;
                    item.IsActive = reported.IsActive;
                    item.Name = reported.Name;
                }
                _Items.AddRange(ActualValue.Where(a => !_Items.Any(i => i.SlotNumber == a.SlotNumber)).ToList());
            }
        }

        /// <summary>
        /// The directory as it is now, as a list of its own.
        /// </summary>
        public List<VCITypeInspectionInfo> GetActualValueStaticCopy()
        {
            lock (_Items)
            {
                return _Items.ToList();
            }
        }

        /// <summary>
        /// A collection of the entries that follows the directory on the calling thread's
        /// dispatcher.
        /// </summary>
        public DispatchedBulkObservableCollection<VCITypeInspectionInfo> GetActualValueDispatchedCopy()
        {
            return _Items.CreateDispatchedCopy(_Items);
        }

        protected override string Format(List<VCITypeInspectionInfo> value)
        {
            return value == null ? "" : string.Join("\n", value.Select(i => i.SlotNumber.ToString(CultureInfo.InvariantCulture) + ":" + i.CRC.ToString(CultureInfo.InvariantCulture) + ":" + (i.IsActive ? "1" : "0") + ":" + i.Name));
        }

        protected override List<VCITypeInspectionInfo> Parse(string text)
        {
            List<VCITypeInspectionInfo> list = new List<VCITypeInspectionInfo>();
            foreach (string line in text.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(new[] { ':' }, 4);
                list.Add(new VCITypeInspectionInfo(int.Parse(fields[0], CultureInfo.InvariantCulture), int.Parse(fields[1], CultureInfo.InvariantCulture),
                    fields[2] == "1", fields[3]));
            }
            return list;
        }
    }
}
