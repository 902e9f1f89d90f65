namespace BelveTor.Model.DataExport
{
    /// <summary>
    /// The map of result values the sensor sends on its data export channel, as the block the
    /// sensor holds.
    /// </summary>
    public class DataExportMap
    {
        public DataExportMap(byte[] mapData)
        {
            MapData = mapData;
        }

        public byte[] MapData { get; private set; }
    }
}
