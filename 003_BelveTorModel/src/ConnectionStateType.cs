namespace BelveTor.Model
{
    /// <summary>
    /// Where a sensor of the neighborhood stands with this program.
    /// </summary>
    public enum ConnectionStateType
    {
        NotConnected,
        Available,
        Connecting,
        Reconnecting,
        Disconnected,
        ChangingProperties,
        UserStoppedConnection,
        NotConnectedToNetwork,
        UnknownIPAddress,
        UnknownMAC
    }
}
