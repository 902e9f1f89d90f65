/*
 * Checks two confirmation dialogs' view models against hand-built sensor descriptions, with no
 * sensor or session involved. The restore test pairs a target with a backup that differ either in
 * the first feature byte or in firmware version, then reads the dialog's error, its primary
 * message and whether Continue can run. The firmware test writes a firmware package to a temporary
 * file and asks whether that file counts as a special downgrade for a sensor reporting a newer
 * version.
 */
using System;
using System.IO;
using System.Text;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Services;
using BelveTor.ViewModel;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The check before a restore: what the backup's sensor used against what the target has; and
    /// the one before a firmware update: whether the file's firmware is older than the sensor's.
    /// </summary>
    public class BackupRestoreTests
    {
        /// <summary>
        /// The firmware version and the first byte of the feature lists are the only parts that
        /// vary. The same byte goes into both the supported and the used list, so in that slot each
        /// sensor built here uses exactly what it supports. The lists are indexed only after
        /// HandleBackwardCompatibility has run.
        /// </summary>
        private static SensorInfo2 Sensor(string firmwareVersion, byte firstFeature)
        {
            var info = new SensorInfo2 { Model = "STAND-IN", Family = "SI-1", FirmwareVersion = firmwareVersion, FirmwareProtocolVersion = 1, PlatformID = 1, PlatformVersion = 1 };
            info.HandleBackwardCompatibility();
            info.SupportedFeatureList[0] = firstFeature;
            info.UsedFeatureList[0] = firstFeature;
            return info;
        }

        /// <summary>
        /// The compatible platforms are set to the SetToDefault2MPGrayscale defaults, and the
        /// backup is stamped with the current time.
        /// </summary>
        private static BackupRestoreConfirmWindowViewModel Confirm(SensorInfo2 target, SensorInfo2 backup)
        {
            var platforms = new CompatiblePlatformAndVersionInfo();
            platforms.SetToDefault2MPGrayscale();
            return new BackupRestoreConfirmWindowViewModel(new FileInfo("backup.sbk"), target, backup, platforms, DateTime.Now);
        }

        [Fact]
        public void ABackupUsingAFeatureTheTargetLacks_BlocksTheRestore_ANewerFirmwareOnlyWarns()
        {
            // Target 0 against backup 1 in the first feature slot means the backup uses a feature
            // the target lacks. In the second pair the features match (1 and 1), and only the
            // backup's firmware (1.2.0 against 1.0.0) is newer.
            var blocked = Confirm(Sensor("1.0.0", 0), Sensor("1.0.0", 1));
            var warned = Confirm(Sensor("1.0.0", 1), Sensor("1.2.0", 1));

            // The mismatch is expected to set an error and disable Continue. The newer firmware is
            // expected to leave no error and only change the primary message.
            Assert.Equal(TextKey.BackupAndRestoreFeatureMismatchError, blocked.ErrorMessage);
            Assert.False(blocked.ContinueCommand.CanExecute(null));
            Assert.Null(warned.ErrorMessage);
            Assert.Equal(TextKey.BackupAndRestoreFirmwareVersionConstraint, warned.PrimaryMessage);
        }

        [Fact]
        public void AFirmwareFileOlderThanTheSensorsFirmware_IsASpecialDowngrade()
        {
            string packageFile = Path.GetTempFileName();
            try
            {
                // A package holding a single manifest entry whose text gives version 2.0.10.
                // Against the sensor's 2.1.0, the second part (0 < 1) makes the file older.
                var package = new TOCDataSet(PayloadType.FirmwarePackage, 1);
                package.AddEntry(PayloadType.FirmwareManifest, 1, 0, Encoding.UTF8.GetBytes("Version=2.0.10\nBuild=7\nType=Beta\n"));
                using (var writer = new BinaryWriter(File.Create(packageFile)))
                    package.Write(writer);
                var update = new SensorFWUpdateService(new SensorDescriptor { SoftwareVersion = "2.1.0" }, new FileInfo(packageFile));

                Assert.True(FirmwareConfirmWindowViewModel.CheckForSpecialDowngrading(new FirmwareConfirmWindowViewModel(update, new MaintenanceOperationEventArgs(121))));
            }
            finally
            {
                // Runs even if the assertion throws, so the temporary package never outlives the
                // test.
                File.Delete(packageFile);
            }
        }
    }
}
