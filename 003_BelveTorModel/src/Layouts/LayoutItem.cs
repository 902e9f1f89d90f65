using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BelveTor.Model.Values;

namespace BelveTor.Model.Layouts
{
    /// <summary>
    /// One entry of a layout page, read from an Item element: the value it shows (AccessID), its
    /// name, the view that edits it, and its sub-items. An item with sub-items is a group, or an
    /// aggregate when it names a view type; the sub-items of an aggregate are its values, each with
    /// its role (ValueType).
    /// </summary>
    public class LayoutItem : ILanguageResource
    {
        private readonly XElement _Element;

        private LayoutItem(XElement element)
        {
            _Element = element;
            AccessID = (string)element.Attribute("AccessID") ?? "";
            ViewType = (string)element.Attribute("ViewType") ?? "";
            ValueType = (string)element.Attribute("ValueType") ?? "";
            TextKeyName = (string)element.Attribute("TextKey") ?? "";
            TextFallbackValue = (string)element.Attribute("Text") ?? "";
            SummaryAccessID = (string)element.Attribute("SummaryAccessID") ?? "";
            CheckAccessID = (string)element.Attribute("CheckAccessID") ?? "";
            TestAccessID = (string)element.Attribute("TestAccessID") ?? "";
            IsExpanded = (bool?)element.Attribute("Expanded") ?? false;
            IsInverted = (bool?)element.Attribute("Inverted") ?? false;
            SubItems = ReadItems(element);
        }

        internal static List<LayoutItem> ReadItems(XElement parent)
        {
            return parent.Elements("Item").Select(e => new LayoutItem(e)).ToList();
        }

        public string AccessID { get; private set; }

        public string ViewType { get; private set; }

        /// <summary>
        /// The role of an aggregate's value ("Operator", "Minimum", ...).
        /// </summary>
        public string ValueType { get; private set; }

        public string TextKeyName { get; private set; }

        public string TextFallbackValue { get; private set; }

        /// <summary>
        /// The value shown as the one-line summary of a group.
        /// </summary>
        public string SummaryAccessID { get; private set; }

        /// <summary>
        /// The boolean value that the tick box of a group or aggregate switches; empty for none.
        /// </summary>
        public string CheckAccessID { get; private set; }

        /// <summary>
        /// The boolean result that tells whether the test a group or aggregate sets up passed.
        /// </summary>
        public string TestAccessID { get; private set; }

        public bool IsExpanded { get; private set; }

        public bool IsInverted { get; private set; }

        public List<LayoutItem> SubItems { get; private set; }

        /// <summary>
        /// An option of the item's view ("Increment", "Log", "ShowLabel", ...); null when the item
        /// sets none.
        /// </summary>
        public string this[string option]
        {
            get { return (string)_Element.Attribute(option); }
        }
    }
}
