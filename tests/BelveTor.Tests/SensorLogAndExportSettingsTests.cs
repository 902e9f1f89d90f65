/*
 * Runs against the sensor session of _StandIn and reads what reached the sensor back from
 * _StandIn.State. Each test starts the session and then drives a service or view model: it snaps
 * two frames and reads the inspection log back, applies FTP settings, or edits a discrete pin's
 * output delay. It then polls with WaitFor until the sensor holds the value expected.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTor.Services;
using BelveTor.SystemSettings.ViewModel;
using BelveTor.Tests.Shared;
using SensorStandIn;
using Utils;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Against the sensor stand-in: its inspection log read back, and the FTP and discrete I/O
    /// settings sent from their system settings screens.
    /// </summary>
    [Collection("Sensor session")]
    public class SensorLogAndExportSettingsTests : System.IDisposable
    {
        private readonly StandInSession _StandIn = new StandInSession();

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        /// <summary>
        /// Gives null when the sensor holds no value of that name, so a WaitFor condition on it is
        /// simply false instead of throwing.
        /// </summary>
        private string StandInValue(string name)
        {
            string value;
            return _StandIn.State.TryGet(name, out value) ? value : null;
        }

        [Fact]
        public void ReadLogs_BringsBackTheInspectionsCapturedBefore()
        {
            _StandIn.StartSession();
            foreach (int captured in new[] { 1, 2 })
            {
                _StandIn.Session.Snap();
                // Waits until each snap is counted before taking the next one, so the log holds
                // frames 1 and 2 when it is read.
                StandInSession.WaitFor(() => _StandIn.Session.InspectionLogsTotalCapturedValue.ActualValue == captured, "inspection " + captured + " in the log");
            }
            InspectionLogsCaptureService logs = _StandIn.Session.InspectionLogsCaptureService;
            List<uint> frames = new List<uint>();
            // Frame numbers are gathered in the order NewItem raises them, and the check expects 1
            // then 2.
            logs.NewItem += (sender, e) => { lock (frames) frames.Add(e.Item.FrameNumber); };

            _StandIn.Session.PublishInspectionLogs();

            StandInSession.WaitFor(() => logs.CaptureState == ItemSourceProgressState.Completed, "the logs to be read");
            lock (frames)
                Assert.Equal(new uint[] { 1, 2 }, frames);
        }

        [Fact]
        public void FTPServerSettings_AppliedReachTheSensor()
        {
            _StandIn.StartSession();
            var ftp = new FTPServerSettingsViewModel(new SensorContext(_StandIn.Session));
            Assert.Equal(21, ftp.ServerPortNumber);

            ftp.ServerIPAddress = "127.0.0.1";
            ftp.ServerPortNumber = 2121;
            ftp.ServerUserName = "camera";
            ftp.ServerPassword = "secret";
            ftp.ServerPassiveMode = false;
            ftp.ConnectionMode = ftp.ConnectionModes.Single(m => m.TextID == "Passive");
            ftp.ApplyCommand.Execute(null);

            // Only ConnectionMode is waited on; the other five fields are read once right after
            // and must already be on the sensor, with the passive flag sent as "0".
            StandInSession.WaitFor(() => StandInValue("Sensor.Communications.FTP.ConnectionMode") == "1", "the FTP settings on the sensor");
            Assert.Equal(new[] { "127.0.0.1", "2121", "camera", "secret", "0" },
                new[] { "ServerIPAddress", "ServerPortNumber", "ServerUsername", "ServerPassword", "ServerPassiveMode" }.Select(s => StandInValue("Sensor.Communications.FTP." + s)));
        }

        [Fact]
        public void DiscreteIO_OutputDelayEditReachesTheSensor()
        {
            _StandIn.StartSession();
            DIO_Info dio = _StandIn.Session.DIO_InfoList.First();
            var pin = new DiscreetIOPinViewModel(_StandIn.Session, dio);

            pin.OutputDelayVM.ParameterValue = 50;

            // The delay of 50 is expected as the fourth comma-separated field of that pin's
            // Definition text.
            StandInSession.WaitFor(() => StandInValue("Sensor.IO.Discretes.DIO_" + dio.IONumber + ".Definition") == "0,0,0,50,0", "the output delay on the sensor");
        }
    }
}
