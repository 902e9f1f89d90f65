namespace BelveTor.Model.IndustrialProtocols
{
    /// <summary>
    /// The map of result values the sensor publishes over its industrial protocols, as the
    /// block the sensor holds.
    /// </summary>
    public class IndustrialEthernetMap
    {
        public IndustrialEthernetMap(byte[] mapData)
        {
            MapData = mapData;
        }

        public byte[] MapData { get; private set; }
    }
}
