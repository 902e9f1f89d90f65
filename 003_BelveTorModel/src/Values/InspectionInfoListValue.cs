using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The sensor's inspection directory: the slots that hold an inspection and their names, one
    /// "slot:name" line each.
    /// </summary>
    public class InspectionInfoListValue : DataValue<List<InspectionInfoListValue.VCITypeInspectionInfo>>
    {
        public InspectionInfoListValue(string textID) : base(textID)
        {
        }

        public class VCITypeInspectionInfo
        {
            public VCITypeInspectionInfo(uint slotNumber, string name)
            {
                SlotNumber = slotNumber;
                Name = name;
            }

            public uint SlotNumber { get; private set; }

            public string Name { get; private set; }
        }

        protected override string Format(List<VCITypeInspectionInfo> value)
        {
            return value == null ? "" : string.Join("\n", value.Select(i => i.SlotNumber.ToString(CultureInfo.InvariantCulture) + ":" + i.Name));
        }

        protected override List<VCITypeInspectionInfo> Parse(string text)
        {
            List<VCITypeInspectionInfo> list = new List<VCITypeInspectionInfo>();
            foreach (string line in text.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                list.Add(new VCITypeInspectionInfo(uint.Parse(line.Substring(0, colon), CultureInfo.InvariantCulture), line.Substring(colon + 1)));
            }
            return list;
        }
    }
}
