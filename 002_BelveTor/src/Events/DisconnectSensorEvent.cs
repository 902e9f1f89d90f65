using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Services;

namespace BelveTor.Events
{
    /// <summary>
    /// Asks to end the connection to the sensor named, or to the connected one when null.
    /// </summary>
    public class DisconnectSensorEvent : PubSubEvent<BaseSensorDescriptor>
    {
    }
}
