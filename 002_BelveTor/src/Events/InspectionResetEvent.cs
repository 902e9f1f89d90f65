using Microsoft.Practices.Prism.PubSubEvents;

namespace BelveTor.Events
{
    /// <summary>
    /// Published when the inspection results are reset.
    /// </summary>
    public class InspectionResetEvent : PubSubEvent<object>
    {
    }
}
