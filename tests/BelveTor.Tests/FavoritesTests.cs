/*
 * Checks that a favorite added to a group is written to a temporary file and comes back with its
 * group name and sensor fields through SerializedFavoritesList.
 */
using System.IO;
using System.Linq;
using BelveTor.Common.Collections;
using BelveTor.Model;
using BelveTor.Networking;
using BelveTor.SensorNeighborhood;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The favorite sensors are written to their file as they change, and read back from it.
    /// </summary>
    public class FavoritesTests
    {
        [Fact]
        public void AddedFavorite_IsSaved_AndReadBack()
        {
            string fileName = Path.GetTempFileName();
            try
            {
                var groups = new BulkObservableCollection<SensorFavoriteGroup> { new SensorFavoriteGroup("Line 1") };
                // The auto-saver is not kept in a variable; the test relies on it writing the file
                // when a sensor is added to the group.
                new FavoritesAutoSave(groups, fileName);
                IPv4Address address;
                // The result of TryParse is ignored; the literal loopback address is expected to
                // parse.
                IPv4Address.TryParse("127.0.0.1", out address);

                groups[0].Sensors.Add(new SensorDescriptor { Name = "Cam A", IPAddress = address, MACAddress = MACAddress.FromString("02-00-00-00-00-01"), SeriesID = "VE" });

                SensorFavoriteGroup read = new SerializedFavoritesList(fileName).GetFavorites().Single();
                SensorDescriptor sensor = read.Sensors.Single();
                Assert.Equal("Line 1", read.Name);
                // A SeriesID of "VE" is expected to read back as IsVESensor true, alongside the
                // name, address and MAC text.
                Assert.Equal(new object[] { "Cam A", "127.0.0.1", "02-00-00-00-00-01", true },
                    new object[] { sensor.Name, sensor.IPAddress.Text, sensor.MACAddress.Text, sensor.IsVESensor });
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
