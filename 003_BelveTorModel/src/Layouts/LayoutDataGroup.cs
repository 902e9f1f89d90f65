using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// A group of layout items, each joined to its values.
    /// </summary>
    public class LayoutDataGroup : LayoutDataCheckable
    {
        public LayoutDataGroup(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
            : base(layoutItem, getDataValue)
        {
            DataValues = layoutItem.SubItems.Select(item => Create(item, getDataValue)).ToList();
        }

        public List<LayoutData> DataValues { get; private set; }
    }
}
