using System;
using System.IO;
using BelveTor.Languages;
using BelveTor.Model.MemoryCore;
using BelveTor.ViewModel;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The check before a restore: what the backup's sensor used against what the target has.
    /// </summary>
    public class BackupRestoreTests
    {
        private static SensorInfo2 Sensor(string firmwareVersion, byte firstFeature)
        {
            var info = new SensorInfo2 { Model = "STAND-IN", Family = "SI-1", FirmwareVersion = firmwareVersion, FirmwareProtocolVersion = 1, PlatformID = 1, PlatformVersion = 1 };
            info.HandleBackwardCompatibility();
            info.SupportedFeatureList[0] = firstFeature;
            info.UsedFeatureList[0] = firstFeature;
            return info;
        }

        private static BackupRestoreConfirmWindowViewModel Confirm(SensorInfo2 target, SensorInfo2 backup)
        {
            var platforms = new CompatiblePlatformAndVersionInfo();
            platforms.SetToDefault2MPGrayscale();
            return new BackupRestoreConfirmWindowViewModel(new FileInfo("backup.sbk"), target, backup, platforms, DateTime.Now);
        }

        [Fact]
        public void ABackupUsingAFeatureTheTargetLacks_BlocksTheRestore_ANewerFirmwareOnlyWarns()
        {
            var blocked = Confirm(Sensor("1.0.0", 0), Sensor("1.0.0", 1));
            var warned = Confirm(Sensor("1.0.0", 1), Sensor("1.2.0", 1));

            Assert.Equal(TextKey.BackupAndRestoreFeatureMismatchError, blocked.ErrorMessage);
            Assert.False(blocked.ContinueCommand.CanExecute(null));
            Assert.Null(warned.ErrorMessage);
            Assert.Equal(TextKey.BackupAndRestoreFirmwareVersionConstraint, warned.PrimaryMessage);
        }
    }
}
