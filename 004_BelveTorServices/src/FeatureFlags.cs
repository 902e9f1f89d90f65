namespace BelveTor.Services
{
    /// <summary>
    /// Which optional features the connected sensor has, known from the values its device
    /// dictionary holds.
    /// </summary>
    public class FeatureFlags
    {
        public FeatureFlags()
        {
        }

        public FeatureFlags(bool supportsGlobalCRC, bool supportsMinHoldReadyTime, bool supportsFeatureUserProfiles)
        {
            SupportsGlobalCRC = supportsGlobalCRC;
            SupportsMinHoldReadyTime = supportsMinHoldReadyTime;
            SupportsFeatureUserProfiles = supportsFeatureUserProfiles;
        }

        public bool SupportsGlobalCRC { get; private set; }

        public bool SupportsMinHoldReadyTime { get; private set; }

        public bool SupportsFeatureUserProfiles { get; private set; }
    }
}
