using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// Values edited together by one view (ViewType), each with its role.
    /// </summary>
    public class LayoutDataAggregate : LayoutDataCheckable
    {
        public LayoutDataAggregate(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
            : base(layoutItem, getDataValue)
        {
            DataValues = layoutItem.SubItems.Select(item => new LayoutDataAggregateValue(item, getDataValue)).ToList();
        }

        public string ViewType
        {
            get { return LayoutItem.ViewType; }
        }

        public List<LayoutDataAggregateValue> DataValues { get; private set; }

        /// <summary>
        /// The value with that role; null when the aggregate has none.
        /// </summary>
        public LayoutDataAggregateValue this[string valueType]
        {
            get { return DataValues.FirstOrDefault(v => v.ValueType == valueType); }
        }
    }
}
