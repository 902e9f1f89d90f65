namespace BelveTor.Services
{
    /// <summary>
    /// This client's release and the range of sensor firmware protocol versions it works with.
    /// </summary>
    public static class Versions
    {
        public const string RELEASE_TYPE = "Release";
        public const uint FirmwareProtocolMinimum = 1;
        public const uint FirmwareProtocolMaximum = 1;
    }
}
