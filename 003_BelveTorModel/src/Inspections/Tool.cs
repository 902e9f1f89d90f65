using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// One tool of the loaded inspection with its own data values, named generically
    /// ("Sensor.Inspection.Tools.Camera.Operations.StartAutoExposure").
    /// </summary>
    public class Tool
    {
        private readonly uint _InstanceIndex;
        private readonly string _ToolTypeString;
        private readonly List<DataValue> _Values;

        public Tool(uint instanceIndex, string toolTypeString, List<DataValue> values)
        {
            _InstanceIndex = instanceIndex;
            _ToolTypeString = toolTypeString;
            _Values = values;
        }

        public uint InstanceIndex
        {
            get { return _InstanceIndex; }
        }

        public string ToolTypeString
        {
            get { return _ToolTypeString; }
        }

        public IEnumerable<DataValue> Values
        {
            get { return _Values; }
        }

        public DataValue GetDataValue(string textID)
        {
            return _Values.FirstOrDefault(v => v.TextID == textID);
        }

        public CommandValue GetCommandValue(string textID)
        {
            return GetDataValue(textID) as CommandValue;
        }
    }
}
