/*
 * Keeps the per-sensor-family folder settings (inspections, images, logs) and a few shared
 * folders, all defaulting under a folder in the all-users Documents. The static constructor builds
 * the lists of path settings. Initialize, called once at startup, adds each family's settings at
 * run time and copies previous-version values when an upgrade is pending. It also forwards
 * settings changes as PathChanged and makes sure every path points at a folder that exists.
 * GetPath and SetPath are extension methods on SensorFamily that read and write those settings.
 * The inspection log path also has a user override that applies to every family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTor.Properties;
using System.Configuration;
using System.IO;
using BelveTor.Model;
using System.ComponentModel;
using BelveTor.Services;

namespace BelveTor
{
    public static class SensorPaths
    {
        private const string DocumentsBase = "Contoso Vision Manager";

        /// <summary>
        /// Root for every default folder: the all-users Documents folder plus the base folder name.
        /// </summary>
        private static readonly string DocumentsBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), DocumentsBase);

        /// <summary>
        /// Once Initialize has hooked the settings object, this is raised on every change to any
        /// application setting, not only the path settings.
        /// </summary>
        public static event Action PathChanged;

        /// <summary>
        /// Makes Initialize do its work once per process. It is set only after every step has
        /// completed.
        /// </summary>
        static bool initialized = false;

        /// <summary>
        /// Path settings used for non-iVu families; iVu families get only an image path.
        /// </summary>
        private static List<PathSetting> VE_Paths;
        private static List<PathSetting> iVu_Paths;

        public static PathSetting Inspections { get; private set; }
        public static PathSetting Images { get; private set; }
        public static PathSetting InspectionLogs { get; private set; }
        public static PathSetting SystemLogs { get; private set; }

        //file path
        private const string Firmware = "Firmware";
        private const string VE = "VE";

        //Backup Feature
        private const string BackupDefaultSubFolder = "Backup and Restore";

        //Industrial Protocols
        private const string IndustrialProtocols = "Industrial Protocols";
        private const string Maps = "Maps";
        public static PathSetting IndustrialProtocolsMaps { get; private set; }

        /// <summary>
        /// All static field initializers, DocumentsBasePath and INSPECTION_LOG_PATH included, run
        /// before this body, so the names used here are already set.
        /// </summary>
        static SensorPaths()
        {
            VE_Paths = new List<PathSetting>();
            VE_Paths.Add(Inspections = new PathSetting("InspectionPath", "Inspections"));
            VE_Paths.Add(Images = new PathSetting("ImagePath", "Images"));
            VE_Paths.Add(InspectionLogs = new PathSetting(INSPECTION_LOG_PATH, "InspectionLogs"));
            VE_Paths.Add(SystemLogs = new PathSetting("SystemLogPath", "SystemLogs"));

            iVu_Paths = new List<PathSetting>();
            iVu_Paths.Add(Images = new PathSetting("ImagePath", ""));
        }

        /// <summary>
        /// Must run after the settings Reload/Upgrade in startup and while SettingsUpgradeRequired
        /// is still set, so previous-version values can be copied.
        /// </summary>
        public static void Initialize(IEnumerable<SensorFamily> allSensorFamilies)
        {
            if (initialized)
                return;

            Properties.Settings settings = Settings.Default;

            object sensorPathsDummy = settings.SensorPathsDummy;

            //ensure all PathSettings use setting names unique to each sensor family, and all have defaults set
            foreach (SensorFamily family in allSensorFamilies)
            {
                List<PathSetting> paths;
                if (family.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU)
                    paths = iVu_Paths;
                else paths = VE_Paths;
                foreach (PathSetting pathSetting in paths)
                {
                    // For example, SeriesID "VE", FamilyID "Smart Cam" and base name "ImagePath"
                    // give "VE_Smart_Cam_ImagePath".
                    string settingName = pathSetting.GetSettingName(family);

                    SettingsProperty setting = settings.Properties[settingName];
                    // These per-family settings are not declared at design time, so they are added
                    // here as user-scoped string properties. The local file provider stores them,
                    // and the family's default folder is their default value. A name that is
                    // already present is left as it is.
                    if (setting == null)
                    {
                        setting = new SettingsProperty(settingName);

                        setting.Provider = settings.Providers["LocalFileSettingsProvider"];

                        setting.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());

                        setting.PropertyType = typeof(string);
                        setting.DefaultValue = pathSetting.GetDefaultValue(family);
                        settings.Properties.Add(setting);
                    }

                    if (settings.SettingsUpgradeRequired)
                    {
                        // Copies the value the previous version stored, if there is one, so
                        // folders the user chose carry over after an upgrade.
                        object previousValue = settings.GetPreviousVersion(settingName);

                        if (previousValue != null)
                            settings[settingName] = previousValue;
                    }
                }
            }
            // Any settings property change, whatever its name, is forwarded as PathChanged.
            settings.PropertyChanged += delegate(Object sender, PropertyChangedEventArgs e)
            {
                // pass through the path changed event
                if (PathChanged != null)
                    PathChanged();
            };

            //ensure the paths being used are valid - either the saved value, or the default
            foreach (SensorFamily family in allSensorFamilies)
            {
                List<PathSetting> paths;
                if (family.SeriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU)
                    paths = iVu_Paths;
                else paths = VE_Paths;
                foreach (PathSetting pathSetting in paths)
                {
                    // A missing folder falls back to the family default, which is created first if
                    // needed. Creation errors are ignored. If the default still does not exist,
                    // SetPath refuses it and the setting stays unchanged.
                    if (!Directory.Exists(family.GetPath(pathSetting)))
                    {
                        if (!Directory.Exists(pathSetting.GetDefaultValue(family)))
                        {
                            try
                            {
                                Directory.CreateDirectory(pathSetting.GetDefaultValue(family));
                            }
                            catch (IOException ioEx)
                            { }
                            catch (UnauthorizedAccessException uaEx)
                            { }
                            catch (ArgumentException argEx)
                            { }
                            catch (NotSupportedException nsEx)
                            { }
                        }
                        family.SetPath(pathSetting, pathSetting.GetDefaultValue(family));
                    }
                }
            }

            #region "Default File Paths"
            #region " Firmware"
            // If the stored firmware folder is missing, the path base\Firmware\VE is stored, which
            // saves the settings, and then the folder is created. Creation errors are ignored.
            if (!Directory.Exists(settings.FirmwareUpdateFileLocation))
            {
                // Common folder structure: /Firmware/VE
                FirmwarePath = Path.Combine(DocumentsBasePath, Firmware);
                FirmwarePath = Path.Combine(FirmwarePath, VE);              
                if (!Directory.Exists(settings.FirmwareUpdateFileLocation))
                {
                    try
                    {
                        Directory.CreateDirectory(settings.FirmwareUpdateFileLocation);
                    }
                    catch (IOException ioEx)
                    { }
                    catch (UnauthorizedAccessException uaEx)
                    { }
                    catch (ArgumentException argEx)
                    { }
                    catch (NotSupportedException nsEx)
                    { }
                }
            }
            #endregion

            #region "Backup and Restore"
            // Same fallback for backups: base\Backup and Restore is stored and created when the
            // stored folder is missing.
            if (!Directory.Exists(BackupFileLocation))
            {
                BackupFileLocation = Path.Combine(DocumentsBasePath, BackupDefaultSubFolder);
                if (!Directory.Exists(BackupFileLocation))
                {
                    try
                    {
                        Directory.CreateDirectory(BackupFileLocation);
                    }
                    catch (IOException ioEx)
                    { }
                    catch (UnauthorizedAccessException uaEx)
                    { }
                    catch (ArgumentException argEx)
                    { }
                    catch (NotSupportedException nsEx)
                    { }
                }
            }
            #endregion

            #region "Industrial Protocls"

            // When the stored protocol maps folder is missing, a path of the form
            // base\SeriesID\Industrial Protocols\Maps is stored. Each assignment saves the
            // settings, and the folder is then created.
            if (!Directory.Exists(settings.IndustrialProtocolsMapsLocation))
            {
                foreach (SensorFamily family in allSensorFamilies)
                {
                    ProtocalsMapsPath = Path.Combine(DocumentsBasePath, family.SeriesID, IndustrialProtocols, Maps);
                }

                if (!Directory.Exists(settings.IndustrialProtocolsMapsLocation))
                {
                    try
                    {
                        Directory.CreateDirectory(settings.IndustrialProtocolsMapsLocation);
                    }
                    catch (IOException ioEx)
                    { }
                    catch (UnauthorizedAccessException uaEx)
                    { }
                    catch (ArgumentException argEx)
                    { }
                    catch (NotSupportedException nsEx)
                    { }
                }
            }
            #endregion
            #endregion
            // Set only here, so an exception thrown earlier lets a later call run Initialize
            // again.
            initialized = true;
        }

        static readonly string INSPECTION_LOG_PATH = "InspectionLogPath";


        /// <summary>
        /// The inspection log setting returns the user override when one is set. A null family gets
        /// the documents base folder, and any other case reads the family's own setting.
        /// </summary>
        public static string GetPath(this SensorFamily sensorFamily, PathSetting setting)
        {
            if (setting.Name == INSPECTION_LOG_PATH && InspectionLogUserPath != string.Empty)
            {
                if (!Directory.Exists(InspectionLogUserPath))
                {
                    // Clearing the override saves the settings, so a folder that has vanished is
                    // forgotten and the base folder is returned in its place.
                    InspectionLogUserPath = string.Empty;
                    return DocumentsBasePath;
                }
                return Settings.Default.InspectionLogUserPath;
            }
            else if (sensorFamily == null)
            {
                return DocumentsBasePath;
            }
            else
                return Settings.Default[setting.GetSettingName(sensorFamily)] as string;
        }

        public static void SetPath(this SensorFamily sensorFamily, PathSetting setting, String value)
        {
            // With no family, only the inspection log override can be set; other settings are
            // ignored.
            if (sensorFamily == null)
            {
                if (setting.Name == INSPECTION_LOG_PATH)
                {
                    if (value.Equals(GetPath(sensorFamily, setting)))
                        return;
                    if (!Directory.Exists(value))
                        return;
                    InspectionLogUserPath = value;
                }
                return;
            }

            // Values equal to the current path and folders that do not exist are ignored, so
            // SetPath never stores a missing folder.
            if (value.Equals(GetPath(sensorFamily, setting)))
                return;
            if (!Directory.Exists(value))
                return;

            Settings.Default[setting.GetSettingName(sensorFamily)] = value;

            // Setting a family's inspection log path also sets the user override, which GetPath
            // then prefers for every family.
            if (setting.Name == INSPECTION_LOG_PATH)
                InspectionLogUserPath = value;

            Settings.Default.Save();
        }

        /// <summary>
        /// This setter and the ones below save all settings at once on every assignment.
        /// </summary>
        public static string FirmwarePath
        {
            get { return BelveTor.Properties.Settings.Default.FirmwareUpdateFileLocation; }
            set
            {
                // set the path
                BelveTor.Properties.Settings.Default.FirmwareUpdateFileLocation = value;

                // save the settings
                BelveTor.Properties.Settings.Default.Save();
            }
        }

        public static string BackupFileLocation
        {
            get { return Properties.Settings.Default.BackupFileLocation; }
            set
            {
                // set the path
                Properties.Settings.Default.BackupFileLocation = value;

                // save the settings
                Properties.Settings.Default.Save();
            }
        }

        public static string InspectionLogUserPath
        {
            get { return Properties.Settings.Default.InspectionLogUserPath; }
            set
            {
                // set the path
                Properties.Settings.Default.InspectionLogUserPath = value;

                // save the settings
                Properties.Settings.Default.Save();
            }
        }
        public static string ProtocalsMapsPath
        {
            get { return Properties.Settings.Default.IndustrialProtocolsMapsLocation; }
            set
            {
                // set the path
                Properties.Settings.Default.IndustrialProtocolsMapsLocation = value;

                // save the settings
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Computed from the base folder each time; it is never stored in settings.
        /// </summary>
        public static string iVuFirmwarePath
        {
            get { return Path.Combine(DocumentsBasePath, Firmware); }
        }

        /// <summary>
        /// Pairs a base setting name with a default subfolder. The family supplies the name prefix
        /// and the parent folders.
        /// </summary>
        public class PathSetting
        {
            private string SettingName;
            private string DefaultSubfolder;

            public PathSetting(string settingName, string defaultSubfolder)
            {
                SettingName = settingName;
                DefaultSubfolder = defaultSubfolder;
            }

            public string GetSettingName(SensorFamily sensorFamily)
            {
                return string.Join("_", sensorFamily.SeriesID, sensorFamily.FamilyID, SettingName).Replace(' ', '_');
            }

            public string GetDefaultValue(SensorFamily sensorFamily)
            {
                // For example, SeriesID "VE", FamilyID "Smart Cam" and "Images" give base\VE\Smart
                // Cam\Images. The iVu empty subfolder yields the family folder itself.
                return Path.Combine(DocumentsBasePath, sensorFamily.SeriesID, sensorFamily.FamilyID, DefaultSubfolder);
            }

            public string Name
            {
                get { return SettingName; }
            }

            public string Folder
            {
                get { return DefaultSubfolder; }
            }
        }
    }
}
