using System.Collections;
using System.Collections.Generic;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    /// <summary>
    /// The sensor-wide values (those of no tool), in the dictionary's order.
    /// </summary>
    public class DataValueSet : IEnumerable<DataValue>
    {
        /// <summary>
        /// The values as one set.
        /// </summary>
        public class Set
        {
            public Set(IEnumerable<DataValue> items)
            {
                Items = items;
            }

            public IEnumerable<DataValue> Items { get; private set; }
        }

        public DataValueSet(IEnumerable<DataValue> items)
        {
            ValueSet = new Set(items);
        }

        public Set ValueSet { get; private set; }

        public IEnumerator<DataValue> GetEnumerator()
        {
            return ValueSet.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
