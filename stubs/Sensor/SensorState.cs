// Stand-in for the sensor device: the settings it keeps, shared by its command, device status
// and synchronization ports. Every change gets the next change set index.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SensorStandIn
{
    public class SensorState
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
        private uint _ChangeSetIndex;

        /// <summary>Raised after each change with its change set index, name and value.</summary>
        public event Action<uint, string, string> Changed;

        public bool TryGet(string name, out string value)
        {
            lock (_Values)
            {
                return _Values.TryGetValue(name, out value);
            }
        }

        public void Set(string name, string value)
        {
            uint index;
            lock (_Values)
            {
                _Values[name] = value;
                index = ++_ChangeSetIndex;
            }
            Action<uint, string, string> changed = Changed;
            if (changed != null)
                changed(index, name, value);
        }

        /// <summary>Forgets every value; no change is raised.</summary>
        public void Clear()
        {
            lock (_Values)
            {
                _Values.Clear();
            }
        }

        /// <summary>Every value, in name order, and the index of the last change.</summary>
        public KeyValuePair<string, string>[] Snapshot(out uint changeSetIndex)
        {
            lock (_Values)
            {
                changeSetIndex = _ChangeSetIndex;
                return _Values.OrderBy(v => v.Key, StringComparer.Ordinal).ToArray();
            }
        }
    }
}
