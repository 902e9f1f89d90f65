/*
 * Starts a command port server on a free port over one shared SensorState, points the static
 * maintenance port assignment at it, then starts a MaintenanceService against loopback, waiting up
 * to 15 seconds. Dispose stops the service before the server. The test downloads a settings backup
 * and then alters the state behind it. It restores in restore mode and reads the state directly to
 * check the result.
 */
using System;
using System.Net;
using BelveTor.Networking;
using BelveTor.Services;
using SensorStandIn;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// A backup's device settings, read from the stand-in over the maintenance port and written
    /// back by a restore.
    /// </summary>
    public class MaintenanceServiceRestoreTests : IDisposable
    {
        private const string SETTING = "Sensor.Communications.Serial.BaudRate";
        private const string USER_PROFILE = "Sensor.System.UserProfile";

        private readonly SensorState _State = new SensorState();
        private readonly CommandPortServer _Maintenance;
        private readonly MaintenanceService _Service = new MaintenanceService();

        public MaintenanceServiceRestoreTests()
        {
            // Port 0 lets the server take any free port; the real number is read back from Port
            // two lines below.
            _Maintenance = new CommandPortServer(0, new SessionCommandHandler(_State));
            _Maintenance.Start();
            // The assignment is static, so it must be made before StartServiceWaitForComplete
            // below, and it is shared with every other test that sets it.
            ServicePortAssignments.MaintenanceChannel = _Maintenance.Port;
            _Service.StartServiceWaitForComplete(new BaseSensorDescriptor
            {
                IPAddress = new IPv4Address(BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0)),
            }, TimeSpan.FromSeconds(15));
        }

        public void Dispose()
        {
            _Service.StopService();
            _Maintenance.Stop();
        }

        private string Value(string name)
        {
            string value;
            // Fails the test, naming the setting, when the state lacks it, so a missing setting is
            // never compared as null.
            Assert.True(_State.TryGet(name, out value), name);
            return value;
        }

        [Fact]
        public void ARestore_PutsTheBackupsSettingsBack_KeepingTheUserProfileWhenAsked()
        {
            string setting = Value(SETTING);
            byte[] backup = _Service.DownloadDeviceSettingsFromSensor();
            // Appending "1" makes the value differ from the backup, so the later equality shows
            // the restore wrote it.
            _State.Set(SETTING, setting + "1");
            // Changed after the backup was taken; with EnterRestoreMode(true) the test expects
            // this "00" to survive the restore.
            _State.Set(USER_PROFILE, "00");

            _Service.EnterRestoreMode(true);
            _Service.UploadDeviceSettingsToSensor(backup);

            Assert.Equal(setting, Value(SETTING));
            Assert.Equal("00", Value(USER_PROFILE));
        }
    }
}
