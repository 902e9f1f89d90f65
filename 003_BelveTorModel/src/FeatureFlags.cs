namespace BelveTor.Model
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

        public FeatureFlags(bool supportsGlobalCRC, bool supportsMinHoldReadyTime, bool supportsFeatureUserProfiles,
            bool supportsIncludingPlaformVersionsInSensorInfo)
        {
            SupportsGlobalCRC = supportsGlobalCRC;
            SupportsMinHoldReadyTime = supportsMinHoldReadyTime;
            SupportsFeatureUserProfiles = supportsFeatureUserProfiles;
            SupportsIncludingPlaformVersionsInSensorInfo = supportsIncludingPlaformVersionsInSensorInfo;
        }

        /// <summary>
        /// The first firmware protocol version with user profiles.
        /// </summary>
        public const uint USER_PROFILES_PROTOCOL_VERSION = 1;

        /// <summary>
        /// Sets the features known from a sensor's firmware protocol version alone, as for a
        /// sensor that is not connected.
        /// </summary>
        public void SetProtocolVersion(uint firmwareProtocolVersion)
        {
            SupportsFeatureUserProfiles = firmwareProtocolVersion >= USER_PROFILES_PROTOCOL_VERSION;
        }

        public bool SupportsGlobalCRC { get; private set; }

        public bool SupportsMinHoldReadyTime { get; private set; }

        public bool SupportsFeatureUserProfiles { get; private set; }

        /// <summary>
        /// The sensor reports its platform's numeric ID and version, so files can carry them.
        /// </summary>
        public bool SupportsIncludingPlaformVersionsInSensorInfo { get; private set; }

        public bool SupportsFeatureFTP { get; set; }

        public bool SupportsFeatureInputString { get; set; }

        /// <summary>
        /// Data export keeps separate missing-value formats for numbers and strings.
        /// </summary>
        public bool SupportsFeatureInputStringExt { get; set; }

        /// <summary>
        /// The measure tool takes constants in real-world units.
        /// </summary>
        public bool SupportsFeatureMeasureToolRWCConstant { get; set; }

        public bool SupportsFeatureSerialPort { get; set; }

        public bool SupportsFeatureDataExport { get; set; }

        public bool SupportsFeatureImageExportImageType { get; set; }

        public bool SupportsTextOnExportImage { get; set; }

        /// <summary>
        /// The industrial protocols publish a user-editable (flex) map of result values.
        /// </summary>
        public bool SupportsFeatureIndustrialEthernetMaps { get; set; }

        /// <summary>
        /// Modbus/TCP can be told to answer unit ID 0.
        /// </summary>
        public bool SupportsFeatureModbusUnitID0 { get; set; }

        /// <summary>
        /// The match tool reports when it found more matches than its result list holds.
        /// </summary>
        public bool SupportsMatchResultBufferFull { get; set; }

        /// <summary>
        /// The blob tool reports each blob's bounding box.
        /// </summary>
        public bool SupportsFeatureBlobBoundingBoxPositions { get; set; }

        /// <summary>
        /// Each tool can be set to count, or not, towards the inspection's pass or fail.
        /// </summary>
        public bool SupportsIndividualToolContributeToInspectionPassFail { get; set; }

        /// <summary>
        /// The measure tool takes its operands as references to other tools' results
        /// (GenericReferenceValue) rather than as measure operand values.
        /// </summary>
        public bool SupportsMeasureTool_2 { get; set; }

        /// <summary>
        /// The number of decimals results are shown with can be set (it travels in the
        /// calibration settings).
        /// </summary>
        public bool SupportsNumDecimalDigitsPrecision { get; set; }
    }
}
