/*
 * Gives the byte width of each channel data type, which MapEntry.EndLocation and
 * IndustrialEthernetMap.WillThisFit use to find where an entry's value ends and whether two
 * entries overlap.
 */
using ChannelDataType = BelveTor.Model.IndustrialProtocols.IndustrialEthernetMap.ChannelDataType;

namespace BelveTor.Model.IndustrialProtocols
{
    public static class ChannelTypeHelper
    {
        /// <summary>Bytes a value of the type takes in the map's output block.</summary>
        public static int GetRelevantTypeSize(ChannelDataType type)
        {
            switch (type)
            {
                case ChannelDataType.int32_t:
                case ChannelDataType.uint32_t:
                case ChannelDataType.float_t:
                    return 4;
                case ChannelDataType.Unsigned8:
                    return 1;
                case ChannelDataType.String32:
                    return 32;
                case ChannelDataType.String64:
                    return 64;
                case ChannelDataType.String100:
                    return 100;
            }
            // Bool, the 16-bit types, String and any unlisted value all take 2 bytes.
            return 2;
        }
    }
}
