using System;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// One value of an aggregate, with its role in it.
    /// </summary>
    public class LayoutDataAggregateValue : LayoutData
    {
        public LayoutDataAggregateValue(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
            : base(layoutItem, getDataValue)
        {
        }

        public string ValueType
        {
            get { return LayoutItem.ValueType; }
        }
    }
}
