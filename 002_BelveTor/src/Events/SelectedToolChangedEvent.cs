using BelveTor.Model.Inspections;
using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.Events
{
    /// <summary>
    /// Published when another tool is selected; the payload is the tool, or null for none.
    /// </summary>
    public class SelectedToolChangedEvent : PubSubEvent<Tool>
    {
    }
}
