using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// The pages that lay out one subject: a tool type, or a screen such as "DataExport".
    /// </summary>
    public class LayoutSet
    {
        internal LayoutSet(XElement element)
        {
            Name = (string)element.Attribute("Name") ?? "";
            Pages = element.Elements("Page").Select(e => new LayoutPage(e)).ToList();
        }

        public string Name { get; private set; }

        public List<LayoutPage> Pages { get; private set; }
    }
}
