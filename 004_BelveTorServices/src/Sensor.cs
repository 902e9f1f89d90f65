using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Layouts;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    /// <summary>
    /// The connected sensor as the session knows it: its descriptor, the values of its device
    /// dictionary, its loaded inspection and the dictionary itself.
    /// </summary>
    public class Sensor
    {
        public const string FOV_MAXIMUM_WIDTH = "Sensor.Imager.FOVMaximumWidth";
        public const string FOV_MAXIMUM_HEIGHT = "Sensor.Imager.FOVMaximumHeight";

        private readonly List<DataValue> _Values;

        public Sensor(BaseSensorDescriptor descriptor, List<DataValue> values, Inspection inspection, DeviceDictionary dictionary = null)
        {
            Descriptor = descriptor;
            _Values = values;
            Inspection = inspection;
            Dictionary = dictionary;
        }

        public BaseSensorDescriptor Descriptor { get; private set; }

        public Inspection Inspection { get; private set; }

        /// <summary>
        /// The device dictionary the sensor sent: its named enumeration sets and its ID.
        /// </summary>
        public DeviceDictionary Dictionary { get; private set; }

        /// <summary>
        /// The layout dictionary the sensor sent; null until it has been read.
        /// </summary>
        public LayoutDictionary LayoutDictionary { get; internal set; }

        public DataValueSet DataValueSet
        {
            get { return new DataValueSet(_Values); }
        }

        /// <summary>
        /// The sensor-wide value of the given name, or null when the sensor has none.
        /// </summary>
        public DataValue GetDataValue(string textID)
        {
            return _Values.FirstOrDefault(v => v.TextID == textID);
        }

        /// <summary>The value with that numeric object id; null when the sensor has none.</summary>
        public DataValue GetDataValue(int numericID)
        {
            return _Values.FirstOrDefault(v => v.NumericID == numericID);
        }

        public int FOVMaximumWidth
        {
            get { return ActualInt(FOV_MAXIMUM_WIDTH); }
        }

        public int FOVMaximumHeight
        {
            get { return ActualInt(FOV_MAXIMUM_HEIGHT); }
        }

        private int ActualInt(string textID)
        {
            Integer32Value value = GetDataValue(textID) as Integer32Value;
            return value == null ? 0 : value.ActualValue;
        }
    }
}
