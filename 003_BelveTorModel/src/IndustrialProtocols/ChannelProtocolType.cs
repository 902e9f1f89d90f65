namespace BelveTor.Model.IndustrialProtocols
{
    /// <summary>
    /// The industrial protocol a map is edited for; each protocol has its own section of the map.
    /// </summary>
    public enum ChannelProtocolType
    {
        EIP,
        PROFINET_IO,
        MODBUS_TCP,
        ETHERNET_IP,
        MELSEC,
        CCLINKIE,
    }
}
