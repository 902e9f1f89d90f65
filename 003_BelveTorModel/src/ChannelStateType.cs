namespace BelveTor.Model
{
    /// <summary>
    /// The state of one sensor channel. The mixed-case names are the same states under the names
    /// the status display uses.
    /// </summary>
    public enum ChannelStateType
    {
        CLOSED_CONNECTION,
        RESERVED,
        CONNECTING,
        CONNECTED,
        CLOSING_CONNECTION,
        CONNECTION_LOST,
        CONNECTION_TIMED_OUT,
        CLOSED_RECEIVE_TIMED_OUT,

        Disconnected = CLOSED_CONNECTION,
        Reserved = RESERVED,
        Connecting = CONNECTING,
        Connected = CONNECTED,
        ConnectionLost = CONNECTION_LOST,
        ConnectionAttempFail = CONNECTION_TIMED_OUT,
        ConnectionAborted = CLOSED_RECEIVE_TIMED_OUT,
    }
}
