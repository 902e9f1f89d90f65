namespace BelveTor.Model
{
    /// <summary>
    /// This client's release and the range of sensor firmware protocol versions it works with.
    /// </summary>
    public static class Versions
    {
        public const string RELEASE_TYPE = "Release";
        public const uint FirmwareProtocolMinimum = 1;
        public const uint FirmwareProtocolMaximum = 1;

        /// <summary>
        /// This client's version and build number ("0": built outside a release).
        /// </summary>
        public const string VERSION = "1.0.0";
        public const string BUILD_NUMBER = "0";

        /// <summary>
        /// Shown beside the version, except on a plain release.
        /// </summary>
        public const string RELEASE_LABEL = RELEASE_TYPE == "Release" ? "" : RELEASE_TYPE;

        /// <summary>
        /// This client's version as shown (see Format).
        /// </summary>
        public static string GetFormatted()
        {
            return Format(VERSION, RELEASE_TYPE, BUILD_NUMBER);
        }

        /// <summary>
        /// A firmware version as shown: "2.1.0", then the release type unless it is a plain
        /// release, then the build number, e.g. "2.1.0 BETA (1234)".
        /// </summary>
        public static string Format(string version, string releaseType, string buildNumber)
        {
            string text = version ?? "";
            if (!string.IsNullOrEmpty(releaseType) && releaseType != RELEASE_TYPE)
                text += " " + releaseType;
            if (!string.IsNullOrEmpty(buildNumber))
                text += " (" + buildNumber + ")";
            return text;
        }
    }
}
