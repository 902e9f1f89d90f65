using System.Collections.Generic;
using System.Linq;

namespace BelveTor.Services
{
    /// <summary>
    /// A family of sensors, known by the series and family IDs the sensor reports.
    /// </summary>
    public class SensorFamily
    {
        public SensorFamily(string seriesID, string familyID)
        {
            SeriesID = seriesID;
            FamilyID = familyID;
        }

        public string SeriesID { get; private set; }
        public string FamilyID { get; private set; }

        /// <summary>The sensor type within the series (ProductFamily.BANNER_VE_TYPE_VISION, ...).</summary>
        public string TypeID { get; set; }
        public string Model { get; set; }
        public uint PlatformID { get; set; }
        public uint PlatformVersion { get; set; }

        public static class PlatformIdentifier
        {
            /// <summary>
            /// The model of the family the model belongs to (the family's model name begins it),
            /// e.g. what an emulator of the family reports; a model of no known family stays as
            /// it is.
            /// </summary>
            public static string ModelAsGenericModel(string model)
            {
                SensorFamily family = ProductFamily.Families.FirstOrDefault(f => !string.IsNullOrEmpty(f.Model) && model != null && model.StartsWith(f.Model));
                return family == null ? model : family.Model;
            }
        }
    }

    /// <summary>
    /// The sensor families the program knows from its start, and those met since, one object per
    /// family ID.
    /// </summary>
    public static class ProductFamily
    {
        public const string BANNER_SENSOR_SERIES_VE = "VE";
        public const string BANNER_SENSOR_SERIES_IVU = "iVu";
        public const string BANNER_VE_TYPE_VISION = "Vision";

        private static readonly Dictionary<string, SensorFamily> _Families = new Dictionary<string, SensorFamily>
        {
            { BANNER_SENSOR_SERIES_VE, new SensorFamily(BANNER_SENSOR_SERIES_VE, BANNER_SENSOR_SERIES_VE) { TypeID = BANNER_VE_TYPE_VISION } },
            { BANNER_SENSOR_SERIES_IVU, new SensorFamily(BANNER_SENSOR_SERIES_IVU, BANNER_SENSOR_SERIES_IVU) },
        };

        public static IEnumerable<SensorFamily> Families
        {
            get { lock (_Families) { return new List<SensorFamily>(_Families.Values); } }
        }

        public static SensorFamily LookupByFamily(string seriesID, string familyID)
        {
            if (familyID == null)
            {
                return null;
            }
            lock (_Families)
            {
                SensorFamily family;
                if (!_Families.TryGetValue(familyID, out family))
                {
                    family = new SensorFamily(seriesID, familyID);
                    _Families.Add(familyID, family);
                }
                return family;
            }
        }
    }
}
