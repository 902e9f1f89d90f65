using System.Collections.Generic;

namespace BelveTor.Services
{
    /// <summary>
    /// A family of sensors, known by the family ID the sensor reports.
    /// </summary>
    public class SensorFamily
    {
        public SensorFamily(string familyID)
        {
            FamilyID = familyID;
        }

        public string FamilyID { get; private set; }
    }

    /// <summary>
    /// The sensor families met so far, one object per family ID.
    /// </summary>
    public static class ProductFamily
    {
        private static readonly Dictionary<string, SensorFamily> _Families = new Dictionary<string, SensorFamily>();

        public static IEnumerable<SensorFamily> Families
        {
            get { lock (_Families) { return new List<SensorFamily>(_Families.Values); } }
        }

        public static SensorFamily LookupByFamily(string familyID)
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
                    family = new SensorFamily(familyID);
                    _Families.Add(familyID, family);
                }
                return family;
            }
        }
    }
}
