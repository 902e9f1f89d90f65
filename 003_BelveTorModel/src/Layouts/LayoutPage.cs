using System.Collections.Generic;
using System.Xml.Linq;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// One page of a layout set: a named list of items.
    /// </summary>
    public class LayoutPage
    {
        internal LayoutPage(XElement element)
        {
            TextKeyName = (string)element.Attribute("TextKey") ?? "";
            TextFallbackValue = (string)element.Attribute("Text") ?? "";
            SubItems = LayoutItem.ReadItems(element);
        }

        public string TextKeyName { get; private set; }

        public string TextFallbackValue { get; private set; }

        public List<LayoutItem> SubItems { get; private set; }
    }
}
