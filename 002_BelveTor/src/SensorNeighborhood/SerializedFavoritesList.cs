/*
 * Converts favorites between the live SensorFavoriteGroup model and an XML file. One constructor
 * flattens groups into name and address strings, another reads a file, and GetFavorites turns the
 * strings back into groups with parsed addresses. The XML has a Favorites root, one Group element
 * per group with a Name attribute, and one Sensor element per sensor whose fields are attributes.
 * Save writes the current Groups, creating the folder first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelveTor.Model;
using BelveTor.Networking;

namespace BelveTor.SensorNeighborhood
{
    /// <summary>
    /// The favorite sensors as the favorites file holds them: groups of sensors, each sensor by
    /// its name, addresses and series.
    /// </summary>
    [XmlRoot("Favorites")]
    public class SerializedFavoritesList
    {
        /// <summary>
        /// One serializer for the type, created once and shared by every read and write.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SerializedFavoritesList));

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the root object
        /// while reading.
        /// </summary>
        public SerializedFavoritesList()
        {
        }

        /// <summary>
        /// Reads the file; a file that isn't a favorites list throws InvalidOperationException.
        /// </summary>
        public SerializedFavoritesList(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                // Only the groups of the deserialized object are kept; this instance takes them
                // over.
                Groups = ((SerializedFavoritesList)Serializer.Deserialize(stream)).Groups;
            }
        }

        public SerializedFavoritesList(IEnumerable<SensorFavoriteGroup> groups)
        {
            // A null address stays null, and XmlSerializer writes no attribute for a null string;
            // other addresses are stored as their Text.
            Groups = groups.Select(g => new Group
            {
                Name = g.Name,
                Sensors = g.Sensors.Select(s => new Sensor
                {
                    Name = s.Name,
                    IPAddress = s.IPAddress == null ? null : s.IPAddress.Text,
                    MACAddress = s.MACAddress == null ? null : s.MACAddress.Text,
                    SeriesID = s.SeriesID,
                }).ToList(),
            }).ToList();
        }

        [XmlElement("Group")]
        public List<Group> Groups = new List<Group>();

        public class Group
        {
            [XmlAttribute]
            public string Name;

            [XmlElement("Sensor")]
            public List<Sensor> Sensors = new List<Sensor>();
        }

        public class Sensor
        {
            [XmlAttribute]
            public string Name;

            [XmlAttribute]
            public string IPAddress;

            [XmlAttribute]
            public string MACAddress;

            [XmlAttribute]
            public string SeriesID;
        }

        public IEnumerable<SensorFavoriteGroup> GetFavorites()
        {
            foreach (Group group in Groups)
            {
                SensorFavoriteGroup favorite = new SensorFavoriteGroup(group.Name);
                foreach (Sensor sensor in group.Sensors)
                {
                    IPv4Address address;
                    // An absent or unreadable address does not stop the sensor from being added.
                    IPv4Address.TryParse(sensor.IPAddress, out address);
                    favorite.Sensors.Add(new SensorDescriptor
                    {
                        Name = sensor.Name,
                        IPAddress = address,
                        MACAddress = MACAddress.FromString(sensor.MACAddress),
                        SeriesID = sensor.SeriesID,
                    });
                }
                // Groups are built lazily, one per enumeration step, so each enumeration creates
                // new group and sensor objects.
                yield return favorite;
            }
        }

        public void Save(string fileName)
        {
            // The folder is created first because File.Create needs it to exist; File.Create then
            // replaces any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (FileStream stream = File.Create(fileName))
            {
                Serializer.Serialize(stream, this);
            }
        }
    }
}
