using BelveTor.Services;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.Events
{
    /// <summary>
    /// Published when a sensor's inspection has been loaded; the payload is the notifier whose
    /// sensor holds it.
    /// </summary>
    public class InspectionLoadedEvent : PubSubEvent<IInspectionNotifier>
    {
    }
}
