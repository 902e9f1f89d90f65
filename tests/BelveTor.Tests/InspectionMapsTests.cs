/*
 * Checks that an IndustrialEthernetMap finds inspections by the slot number in its entries. Saving
 * a map to disk and loading it into another map must keep its entries and mark the loaded map as
 * changed.
 */
using System.IO;
using BelveTor.Model.IndustrialProtocols;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The industrial protocol map: which inspections it takes values from, and saving/loading it.
    /// </summary>
    public class InspectionMapsTests
    {
        /// <summary>
        /// Builds one zeroed entry whose bytes 4 and 5 hold the slot, low byte first: for 300 that
        /// is 44, then 1.
        /// </summary>
        private static byte[] MapWithSlot(ushort slot)
        {
            var data = new byte[MapEntry.RecordSize];
            data[4] = (byte)slot;
            data[5] = (byte)(slot >> 8);
            return data;
        }

        [Fact]
        public void AnEntryOfTheSlotPutsTheInspectionInTheMap()
        {
            var map = new IndustrialEthernetMap(MapWithSlot(300), null);

            Assert.True(map.IsInspectionFoundInMap(300));
            Assert.False(map.IsInspectionFoundInMap(1));
        }

        [Fact]
        public void AMapLoadedFromDiskDiffersFromTheSensorsUntilSent()
        {
            var path = Path.GetTempFileName();
            new IndustrialEthernetMap(MapWithSlot(7), null).ToDisk(path);
            var map = new IndustrialEthernetMap(new byte[0], null);

            map.FromDisk(path);
            File.Delete(path);

            Assert.True(map.IsMapChanged);
            Assert.True(map.IsInspectionFoundInMap(7));
        }
    }
}
