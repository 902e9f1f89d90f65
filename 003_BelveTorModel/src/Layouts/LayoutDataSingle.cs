/*
 * LayoutData.Create builds this kind for any item without sub-items; it only keeps the base
 * class's looked-up data and summary values.
 */
using System;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    public class LayoutDataSingle : LayoutData
    {
        public LayoutDataSingle(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
            : base(layoutItem, getDataValue)
        {
        }
    }
}
