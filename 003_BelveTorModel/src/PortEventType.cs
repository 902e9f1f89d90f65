/*
 * Connection lifecycle states a port reports, covering attempts, refusals, timeouts, loss,
 * connection and closing.
 */
namespace BelveTor.Model
{
    public enum PortEventType
    {
        CONNECTING,
        CONNECTION_REFUSED_NO_LISTENER,
        CONNECTION_REFUSED_ALREADY_CONNECTED,
        CONNECTION_TIMED_OUT,
        CONNECTION_LOST,
        CONNECTED,
        CLOSED,
        CLOSED_RECEIVE_TIMED_OUT,
    }
}
