using System.Collections.Generic;

namespace BelveTor.Model.Inspections
{
    /// <summary>
    /// The inspection loaded on the sensor, as its tools in execution order.
    /// </summary>
    public class Inspection
    {
        private readonly List<Tool> _Tools = new List<Tool>();

        public List<Tool> Tools
        {
            get { return _Tools; }
        }
    }
}
