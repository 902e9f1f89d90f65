/*
 * Writes a firmware package file holding a manifest and a three-byte image, then runs
 * SensorFWUpdateService against a command port server on loopback. Update hands its event args to
 * the callback, and the callback's return value answers it. The test answers false for a 0.9
 * package and true for a 9.0 one, then checks the firmware version in SensorState after each. Both
 * runs share one temp file, which each Service call rewrites and Dispose deletes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using BelveTor.Model;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Networking;
using BelveTor.Services;
using SensorStandIn;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// A firmware update of the stand-in from a firmware package, over the maintenance port.
    /// </summary>
    public class SensorFWUpdateServiceTests : IDisposable
    {
        private readonly SensorState _State = new SensorState();
        private readonly CommandPortServer _Maintenance;
        /// <summary>
        /// GetTempFileName creates an empty file here; Service later overwrites it through
        /// File.Create.
        /// </summary>
        private readonly string _Package = Path.GetTempFileName();

        public SensorFWUpdateServiceTests()
        {
            _Maintenance = new CommandPortServer(0, new SessionCommandHandler(_State));
            _Maintenance.Start();
            ServicePortAssignments.MaintenanceChannel = _Maintenance.Port;
        }

        public void Dispose()
        {
            _Maintenance.Stop();
            File.Delete(_Package);
        }

        private SensorFWUpdateService Service(string version)
        {
            // The manifest gives version, build 7 and type on separate lines; the test reads
            // version and build back from the state after the accepted update.
            var package = new TOCDataSet(PayloadType.FirmwarePackage, 1);
            package.AddEntry(PayloadType.FirmwareManifest, 1, 0, Encoding.UTF8.GetBytes("Version=" + version + "\nBuild=7\nType=Release\n"));
            package.AddEntry(PayloadType.FirmwareImage, 1, 0, new byte[] { 1, 2, 3 });
            using (var writer = new BinaryWriter(File.Create(_Package)))
                package.Write(writer);
            var descriptor = new SensorDescriptor { IPAddress = new IPv4Address(BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0)) };
            return new SensorFWUpdateService(descriptor, new FileInfo(_Package));
        }

        private string Value(string name)
        {
            string value;
            _State.TryGet(name, out value);
            return value;
        }

        [Fact]
        public void AnAcceptedUpgrade_RunsTheNewFirmware_ARefusedDowngradeChangesNothing()
        {
            // Read before any update, so the refused downgrade can be shown to leave it unchanged.
            string running = Value("Sensor.Info.FirmwareVersion");
            SensorFWUpdateService downgrade = Service("0.9");
            MaintenanceOperationEventArgs verdict = null;

            downgrade.Update(v => { verdict = v; return false; });

            // The two verdicts differ in ExportHeaderType: 121 here for the 0.9 package, 120 for
            // the 9.0 package at the later check.
            Assert.Equal(121, verdict.ExportHeaderType);
            Assert.Equal(running, downgrade.SensorDescriptor.SoftwareVersion);
            Assert.Equal(running, Value("Sensor.Info.FirmwareVersion"));

            // This second Service call rewrites the same package file with version 9.0 before
            // building a new service.
            Service("9.0").Update(v => { verdict = v; return true; });

            Assert.Equal(120, verdict.ExportHeaderType);
            Assert.Equal("9.0", Value("Sensor.Info.FirmwareVersion"));
            Assert.Equal("7", Value("Sensor.Info.BuildNumber"));
        }
    }
}
