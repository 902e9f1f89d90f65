using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Enums;

namespace BelveTor.Events
{
    /// <summary>
    /// Asks the system settings screen to show one of its tabs.
    /// </summary>
    public class SystemSettingsTabEvent : PubSubEvent<GlobalEnums.SystemSettingsPageID>
    {
    }
}
