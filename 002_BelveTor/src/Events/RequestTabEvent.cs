using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Enums;

namespace BelveTor.Events
{
    /// <summary>
    /// Asks the main window to show one of its pages.
    /// </summary>
    public class RequestTabEvent : PubSubEvent<GlobalEnums.MainTabPageID>
    {
    }
}
