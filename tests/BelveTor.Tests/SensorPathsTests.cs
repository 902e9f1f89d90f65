/*
 * Checks the folders SensorPaths.Initialize gives sensor families. Each test builds families under
 * a fresh GUID name, so no saved folder applies to them, and sets SettingsUpgradeRequired to false
 * through reflection before Initialize. The second test also clears the private static initialized
 * flag so that Initialize runs again within one process.
 */
using System.Configuration;
using System.IO;
using System.Reflection;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The folders SensorPaths sets up for each sensor family.
    /// </summary>
    public class SensorPathsTests
    {
        [Fact]
        public void Initialize_GivesVEFamiliesTheirFoldersAndiVuFamiliesTheirImageFolder()
        {
            // Families new to the user settings file, so no folder saved by an earlier run is read.
            string run = System.Guid.NewGuid().ToString("N");
            SensorFamily ve = ProductFamily.LookupByFamily(ProductFamily.BANNER_SENSOR_SERIES_VE, "PathsVE" + run);
            SensorFamily ivu = ProductFamily.LookupByFamily(ProductFamily.BANNER_SENSOR_SERIES_IVU, "PathsiVu" + run);

            // No earlier version to carry over (Mono has no GetPreviousVersion).
            var settings = (ApplicationSettingsBase)typeof(SensorPaths).Assembly.GetType("BelveTor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["SettingsUpgradeRequired"] = false;

            SensorPaths.Initialize(new[] { ve, ivu });

            // For a VE family, both folders sit under VE and then the family name; the iVu
            // family's image folder is the family's own folder under iVu.
            Assert.EndsWith(Path.Combine("VE", "PathsVE" + run, "Inspections"), ve.GetPath(SensorPaths.Inspections));
            Assert.EndsWith(Path.Combine("VE", "PathsVE" + run, "SystemLogs"), ve.GetPath(SensorPaths.SystemLogs));
            Assert.EndsWith(Path.Combine("iVu", "PathsiVu" + run), ivu.GetPath(SensorPaths.Images));
        }

        [Fact]
        public void Initialize_TakesTheCreatedDefaultFolderWhenTheSavedFolderAndTheDefaultAreGone()
        {
            string run = System.Guid.NewGuid().ToString("N");
            SensorFamily ve = ProductFamily.LookupByFamily(ProductFamily.BANNER_SENSOR_SERIES_VE, "DeletedVE" + run);
            var settings = (ApplicationSettingsBase)typeof(SensorPaths).Assembly.GetType("BelveTor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["SettingsUpgradeRequired"] = false;
            // Initialize runs once per process; each run here starts as the program's start does.
            FieldInfo initialized = typeof(SensorPaths).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static);
            initialized.SetValue(null, false);
            SensorPaths.Initialize(new[] { ve });
            string defaultFolder = ve.GetPath(SensorPaths.Inspections);
            // A saved folder outside the default is set, and then both it and the default are
            // deleted, so the next Initialize finds neither.
            string saved = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), run)).FullName;
            ve.SetPath(SensorPaths.Inspections, saved);
            Directory.Delete(saved);
            Directory.Delete(defaultFolder);

            settings["SettingsUpgradeRequired"] = false;
            initialized.SetValue(null, false);
            SensorPaths.Initialize(new[] { ve });
            // The flag is cleared again afterwards so that a later Initialize in this process is
            // not skipped.
            initialized.SetValue(null, false);

            // Initialize must create the default folder again and take it, because the saved
            // folder is gone.
            Assert.Equal(defaultFolder, ve.GetPath(SensorPaths.Inspections));
            Assert.True(Directory.Exists(defaultFolder));
        }
    }
}
