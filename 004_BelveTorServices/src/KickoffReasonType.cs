namespace BelveTor.Services
{
    /// <summary>
    /// Why the sensor ended this client's connection (None: it has not).
    /// </summary>
    public enum KickoffReasonType
    {
        None,
        KickoffNewConnection,
        KickoffConnectionTimeout,
        KickoffConnectionLost,
        KickoffInvalidNetworkAddress,
        KickoffNetworkAddressChanged,
        KickoffNetworkConfigurationChanged,
        KickoffFirmwareUpdate,
        KickoffSystemRestore,
        KickoffShutdown
    }
}
