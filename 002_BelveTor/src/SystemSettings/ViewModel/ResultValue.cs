using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTor.SystemSettings.ViewModel
{
    /// <summary>
    /// The result a map entry sends: dictionary object, list index (from 1), aggregate member and type.
    /// </summary>
    public class ResultValue
    {
        public uint ObjectId { get; set; }
        public uint ArrayIndex { get; set; }
        public ushort Subfield { get; set; }
        public ChannelDataType DataType { get; set; }
    }
}
