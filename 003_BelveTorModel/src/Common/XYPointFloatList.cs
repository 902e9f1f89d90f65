using System.Collections.Generic;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The points of a bead's line, in order.
    /// </summary>
    public class XYPointFloatList : List<XYPointFloat>
    {
        /// <summary>Takes copies of the other list's points in place of its own.</summary>
        public void UpdateFrom(XYPointFloatList other)
        {
            Clear();
            foreach (XYPointFloat point in other)
            {
                Add(new XYPointFloat(point));
            }
        }
    }
}
