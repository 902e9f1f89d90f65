/*
 * User-scoped settings kept by ApplicationSettingsBase. Each property reads and writes the base
 * indexer under its own name and casts the stored object back, and every caller shares the one
 * instance behind Default.
 */
using System.Configuration;

namespace BelveTor.Properties
{
    /// <summary>
    /// The user's settings of the program. SensorPaths adds the per-family folder settings at run
    /// time.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so its indexer can be used from more than one
        /// thread. The static field is built once, when the class is first used.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// True until the settings of an earlier version have been carried over.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SettingsUpgradeRequired
        {
            // The indexer key must be spelled exactly as the property is named, because the base
            // class finds each setting by the property's name. A mismatch fails at run time, not
            // at compile time.
            get { return (bool)this["SettingsUpgradeRequired"]; }
            set { this["SettingsUpgradeRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("en")]
        public string SelectedLanguage
        {
            // Reads as "en" until another value is set. A set value lasts beyond this run only
            // once Save is called on the instance.
            get { return (string)this["SelectedLanguage"]; }
            set { this["SelectedLanguage"] = value; }
        }

        /// <summary>
        /// Read only to make the settings load before SensorPaths adds its own.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SensorPathsDummy
        {
            get { return (string)this["SensorPathsDummy"]; }
            set { this["SensorPathsDummy"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string InspectionLogUserPath
        {
            get { return (string)this["InspectionLogUserPath"]; }
            set { this["InspectionLogUserPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string IndustrialProtocolsMapsLocation
        {
            get { return (string)this["IndustrialProtocolsMapsLocation"]; }
            set { this["IndustrialProtocolsMapsLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FirmwareUpdateFileLocation
        {
            get { return (string)this["FirmwareUpdateFileLocation"]; }
            set { this["FirmwareUpdateFileLocation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BackupFileLocation
        {
            get { return (string)this["BackupFileLocation"]; }
            set { this["BackupFileLocation"] = value; }
        }

        /// <summary>
        /// Stored as text like the settings below, with an empty default, so code that reads a
        /// number from it has to parse it and cope with the empty string.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GripperSize
        {
            get { return (string)this["GripperSize"]; }
            set { this["GripperSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ImageROILabelHeight
        {
            get { return (string)this["ImageROILabelHeight"]; }
            set { this["ImageROILabelHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ImageROILabelOpacity
        {
            get { return (string)this["ImageROILabelOpacity"]; }
            set { this["ImageROILabelOpacity"] = value; }
        }

        /// <summary>
        /// Kept as a string rather than a bool or an enum, so its readers must parse it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ImageROILabelControlVisibility
        {
            get { return (string)this["ImageROILabelControlVisibility"]; }
            set { this["ImageROILabelControlVisibility"] = value; }
        }
    }
}
