using Microsoft.Practices.Prism.PubSubEvents;
using BelveTor.Services;

namespace BelveTor.Events
{
    /// <summary>
    /// Published once the session with the sensor the user connected to runs; the main window
    /// builds its screens for it.
    /// </summary>
    public class ConnectSensorEvent : PubSubEvent<BaseSensorDescriptor>
    {
    }
}
