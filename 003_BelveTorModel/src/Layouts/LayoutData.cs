using System;
using System.ComponentModel;
using System.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// A layout item joined to the data values it shows. Create picks the kind from the item: a
    /// group when it has sub-items and no view type, an aggregate when it has both, else a single
    /// value.
    /// </summary>
    public abstract class LayoutData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected LayoutData(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
        {
            LayoutItem = layoutItem;
            DataValue = Lookup(getDataValue, layoutItem.AccessID);
            SummaryValue = Lookup(getDataValue, layoutItem.SummaryAccessID);
        }

        public static LayoutData Create(LayoutItem layoutItem, Func<string, DataValue> getDataValue)
        {
            if (!layoutItem.SubItems.Any())
                return new LayoutDataSingle(layoutItem, getDataValue);
            if (layoutItem.ViewType.Length == 0)
                return new LayoutDataGroup(layoutItem, getDataValue);
            return new LayoutDataAggregate(layoutItem, getDataValue);
        }

        /// <summary>
        /// The same for the connected sensor: what the layout shows does not depend on its
        /// features below the page (ToolPageViewModel leaves out the page's items it lacks).
        /// </summary>
        public static LayoutData Create(LayoutItem layoutItem, Func<string, DataValue> getDataValue, FeatureFlags featureFlags)
        {
            return Create(layoutItem, getDataValue);
        }

        protected static DataValue Lookup(Func<string, DataValue> getDataValue, string accessID)
        {
            return accessID.Length == 0 ? null : getDataValue(accessID);
        }

        public LayoutItem LayoutItem { get; private set; }

        /// <summary>
        /// The value the item edits; null for an item that names none.
        /// </summary>
        public DataValue DataValue { get; private set; }

        public DataValue SummaryValue { get; private set; }

        public bool IsExpanded
        {
            get { return LayoutItem.IsExpanded; }
        }

        public bool IsInverted
        {
            get { return LayoutItem.IsInverted; }
        }

        protected void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
