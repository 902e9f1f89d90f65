/*
 * Drives the program's sensor session against the simulated sensor on loopback, one family of
 * commands per test: start and stop, capture, image push, slot and tool commands, reboot, the
 * debug log, the resets, Ethernet settings and calibrations. Each test starts the session through
 * its StandInSession. It sends commands through the session and checks the sensor's side (slots,
 * state values) and the session's side. Where an answer comes back asynchronously it waits with
 * StandInSession.WaitFor. Completes and Complete turn callback-style commands into blocking calls
 * bounded by WAIT_MSEC, and Dispose tears the session down after each test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using BelveTor.Common.Collections;
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.Model.Common;
using BelveTor.Model.Common.DeviceStatus;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.SystemDebugLog;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.Services.SystemDebugLog;
using BelveTor.Tests.Shared;
using SensorStandIn;
using Xunit;

namespace BelveTorServices.Tests
{
    /// <summary>
    /// The program's sensor session, started against the sensor stand-in on loopback: each test
    /// starts a session, runs one family of commands, and stops it.
    /// </summary>
    public class SensorSessionServiceTests : IDisposable
    {
        /// <summary>
        /// Same bound as StandInSession's own waits, so a callback that never comes fails the test
        /// instead of hanging it.
        /// </summary>
        private const int WAIT_MSEC = StandInSession.WAIT_MSEC;

        private readonly StandInSession _StandIn = new StandInSession();

        public void Dispose()
        {
            _StandIn.Dispose();
        }

        /// <summary>
        /// For commands that only report completion: the action passed in sets the event, and the
        /// test fails if it isn't called within WAIT_MSEC.
        /// </summary>
        private static void Completes(Action<Action> command)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            command(() => done.Set());
            Assert.True(done.WaitOne(WAIT_MSEC), "The completion action was not called");
        }

        /// <summary>
        /// For commands whose completion carries a CommandValueException: returns it, and the tests
        /// read null as the sensor accepting the command.
        /// </summary>
        private static CommandValueException Complete(Action<Action<CommandValueException>> command)
        {
            CommandValueException result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The result is stored before Set, so once WaitOne returns true the return statement
            // sees it.
            command(exception => { result = exception; done.Set(); });
            Assert.True(done.WaitOne(WAIT_MSEC), "The command did not complete");
            return result;
        }

        [Fact]
        public void StartService_ReachesRunningWithTheSensorsDeviceSettings()
        {
            List<ServiceStateType> states = new List<ServiceStateType>();
            // Subscribed before StartSession so the first transitions are caught; only the first
            // two are checked, so later state changes don't break the test.
            _StandIn.Session.ServiceStateUpdated += (sender, e) => states.Add(e.ServiceState);

            _StandIn.StartSession();

            Assert.Equal(new[] { ServiceStateType.SERVICE_STARTING, ServiceStateType.SERVICE_RUNNING }, states.Take(2).ToArray());
            Assert.True(_StandIn.Descriptor.IsConnected);
            Assert.Equal("Sensor stand-in", _StandIn.Session.NameValue.ActualValue);
            Assert.Equal(32, _StandIn.Session.FOVMaximumWidth);
            Assert.Equal("Camera", _StandIn.Session.Sensor.Inspection.Tools.Single().ToolTypeString);
            Assert.Equal(16, _StandIn.Session.ToolBox.Count);
            Assert.Equal(5, _StandIn.Session.DIO_InfoList.Count());
            Assert.Equal(ChannelStateType.CONNECTED, _StandIn.Session.ChannelStatusList.Single(c => c.PortNumber == ServicePortAssignments.GUICommandChannel).ChannelState);
        }

        [Fact]
        public void StopService_ClosesTheSessionAndItsChannels()
        {
            _StandIn.StartSession();

            _StandIn.Session.StopService();

            Assert.Equal(ServiceStateType.SERVICE_STOPPED, _StandIn.Session.ServiceState);
            Assert.Null(_StandIn.Session.Sensor);
            Assert.Null(_StandIn.Session.ActiveDescriptor);
            Assert.False(_StandIn.Descriptor.IsConnected);
            Assert.DoesNotContain(_StandIn.Session.ChannelStatusList, c => c.ChannelState == ChannelStateType.CONNECTED);
        }

        [Fact]
        public void Snap_GivesACapturedInspectionWithItsImageAndResults()
        {
            _StandIn.StartSession();
            ManualResetEvent received = new ManualResetEvent(false);
            // The handler is attached before Snap, so a frame that arrives quickly is still
            // signalled.
            _StandIn.Session.CapturedInspectionReceived += (sender, e) => received.Set();

            _StandIn.Session.Snap();

            Assert.True(received.WaitOne(WAIT_MSEC));
            bool inputsChanged = false;
            CapturedInspection inspection = _StandIn.Session.GetNextPendingCapturedInspection(null, ref inputsChanged);
            // The first snap of a fresh session, so frame number 1.
            Assert.Equal(1u, inspection.FrameNumber);
            // The buffer size equals width times height, that is one byte per pixel.
            Assert.Equal(CapturePortServer.FrameWidth * CapturePortServer.FrameHeight, inspection.CapturedImageBuffer.ImageSizeBytes);
            Assert.Equal("Pass", _StandIn.Session.Sensor.Inspection.InspectionStatusValue.ActualValue.TextID);
            Assert.True(_StandIn.Session.Sensor.Inspection.InspectionPass.ActualValue);
            Assert.Equal(1, _StandIn.Session.Sensor.Inspection.FrameNumberValue.ActualValue);
        }

        /// <summary>
        /// An image file dropped on the image area goes to the sensor, which captures a frame; a
        /// file that can't be read fails that push but not the next one.
        /// </summary>
        [Fact]
        public void PushImagesToSensor_TriggersACapture_AfterAPushThatFailed()
        {
            _StandIn.StartSession();
            ManualResetEvent received = new ManualResetEvent(false);
            _StandIn.Session.CapturedInspectionReceived += (sender, e) => received.Set();
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
            // A two-byte file at a real path is all this push is given; the missing path below is
            // what makes the first push fail.
            File.WriteAllBytes(image, new byte[] { 0x42, 0x4D });

            try
            {
                // The failing push throws from the call itself; the next push must still reach the
                // sensor and bring back a captured frame.
                Assert.Throws<FileNotFoundException>(() => _StandIn.Session.PushImagesToSensor(new[] { image + ".missing.ilg" }, false));
                _StandIn.Session.PushImagesToSensor(new[] { image }, false);

                Assert.True(received.WaitOne(WAIT_MSEC));
            }
            finally
            {
                // The temporary file is removed whether or not the asserts pass.
                File.Delete(image);
            }
        }

        [Fact]
        public void ProductChange_LoadsTheInspectionOfTheSlot()
        {
            _StandIn.StartSession();
            // Slot 2 must hold an inspection before the product change can load it.
            Assert.Null(Complete(done => _StandIn.Session.AddNewInspection(2, "Second", done)));

            _StandIn.Session.ProductChange(2);

            // The sensor's active slot and the session's number and name for it change separately,
            // so each is waited for.
            StandInSession.WaitFor(() => _StandIn.Sensor.ActiveSlot == 2, "the sensor to load slot 2");
            StandInSession.WaitFor(() => _StandIn.Session.InspectionNumberValue.ActualValue == 2 && _StandIn.Session.InspectionNameValue.ActualValue == "Second",
                    "the session to see slot 2 loaded");
        }

        [Fact]
        public void InspectionCommands_AddRenameCopyMoveAndRemoveSlots()
        {
            _StandIn.StartSession();

            // Slot 1 is the only one at the start, and the add fills slot 2, which the rename that
            // follows needs.
            Assert.Null(Complete(done => _StandIn.Session.AddInspection(done)));
            Assert.Null(Complete(done => _StandIn.Session.RenameInspection(2, "Renamed", done)));
            Assert.Null(Complete(done => _StandIn.Session.CopyInspection(2, 3, "Copy", done)));
            // MoveInspection returns a bool at once instead of taking a callback, so the move is
            // waited for on the sensor's side.
            Assert.True(_StandIn.Session.MoveInspection(3, 7));
            StandInSession.WaitFor(() => _StandIn.Sensor.Slots.ContainsKey(7), "the move");
            Assert.Null(Complete(done => _StandIn.Session.RemoveInspection(2, done)));

            // Traced: slot 1 at the start, the add gives 2, the copy gives 3, the move turns 3
            // into 7, and the removal drops 2, leaving 1 and 7 with 7 named Copy.
            Assert.Equal(new[] { 1, 7 }, _StandIn.Sensor.Slots.Keys);
            Assert.Equal("Copy", _StandIn.Sensor.Slots[7].Key);
            // The session's directory is updated after the sensor's slots, so it is waited for
            // separately.
            StandInSession.WaitFor(() => _StandIn.Session.InspectionDirectory.ActualValue.Select(i => i.SlotNumber).SequenceEqual(new[] { 1, 7 }),
                    "the session's inspection directory");
        }

        [Fact]
        public void RefusedCommand_ReachesOnCompleteWithTheSensorsError()
        {
            _StandIn.StartSession();

            // Slot 9 was never filled, so the sensor refuses the removal. The exception carries
            // the refusal text and the data value of the command that was refused.
            CommandValueException exception = Complete(done => _StandIn.Session.RemoveInspection(9, done));

            Assert.Equal(SessionCommandHandler.REFUSED + " SLOT_EMPTY", exception.Message);
            Assert.Same(exception.CommandValue, _StandIn.Session.Sensor.GetDataValue("Sensor.System.ProductChange.RemoveInspection"));
        }

        [Fact]
        public void DownloadThenUpload_CopiesAnInspectionIntoAnotherSlot()
        {
            _StandIn.StartSession();

            // The downloaded bytes of slot 1 are uploaded into slot 4, after which both slots list
            // the same tools.
            byte[] inspection = _StandIn.Session.DownloadInspection(1);
            MaintenanceOperationEventType outcome = _StandIn.Session.UploadInspection(4, inspection);

            Assert.Equal(MaintenanceOperationEventType.UploadProfileComplete, outcome);
            Assert.Equal(new uint[] { 1, 4 }, _StandIn.Session.DownloadInspectionSlotList());
            Assert.Equal(_StandIn.Sensor.Slots[1].Value, _StandIn.Sensor.Slots[4].Value);
            // An empty upload is reported as a corrupted file through the return value rather than
            // as an exception.
            Assert.Equal(MaintenanceOperationEventType.UploadFileCorrupted, _StandIn.Session.UploadInspection(5, new byte[0]));
        }

        [Fact]
        public void ToolCommands_AddCopyMoveAndRemoveTools()
        {
            _StandIn.StartSession();
            // Reads the sensor's slot, unlike the next test, which reads the session's tools.
            Func<string> tools = () => string.Join(",", _StandIn.Sensor.Slots[_StandIn.Sensor.ActiveSlot].Value);

            _StandIn.Session.AddTool("Blob");
            StandInSession.WaitFor(() => tools() == "Camera,Blob", "the added tool");
            _StandIn.Session.CopyTool(2);
            StandInSession.WaitFor(() => tools() == "Camera,Blob,Blob", "the copied tool");
            _StandIn.Session.AddTool("Edge");
            StandInSession.WaitFor(() => tools() == "Camera,Blob,Blob,Edge", "the second added tool");
            _StandIn.Session.MoveTool(3, 1);
            StandInSession.WaitFor(() => tools() == "Camera,Edge,Blob,Blob", "the moved tool");
            // There are two Blobs at this point, and removing either one leaves the string
            // "Camera,Edge,Blob".
            _StandIn.Session.RemoveTool(3);
            StandInSession.WaitFor(() => tools() == "Camera,Edge,Blob", "the removed tool");
        }

        [Fact]
        public void ToolCommands_TheSessionsToolsFollowTheSensor()
        {
            _StandIn.StartSession();
            Func<string> tools = () => string.Join(",", _StandIn.Session.Sensor.Inspection.Tools.ToArray().Select(t => t.ToolTypeString));

            _StandIn.Session.AddTool("Blob");
            StandInSession.WaitFor(() => tools() == "Camera,Blob", "the session's tools after the add");
            _StandIn.Session.RemoveTool(2);
            StandInSession.WaitFor(() => tools() == "Camera", "the session's tools after the removal");

            // After both waits pass, the session's list must also equal the sensor's slot, not
            // just the expected text.
            Assert.Equal(string.Join(",", _StandIn.Sensor.Slots[_StandIn.Sensor.ActiveSlot].Value), tools());
        }

        [Fact]
        public void RebootSensor_CompletesAndTheSensorCountsTheBoot()
        {
            _StandIn.StartSession();
            // The completion can come before the new boot count reaches the session, so the count
            // is waited for.
            Completes(done => _StandIn.Session.RebootSensor(done));

            StandInSession.WaitFor(() => _StandIn.Session.BootCountValue.ActualValue == 2, "the boot count");
        }

        [Fact]
        public void SystemDebugLog_GetsTheSensorsEventsUntilAReset()
        {
            _StandIn.StartSession();
            SystemDebugLogService log = _StandIn.Session.SystemDebugLogService;
            Completes(done => _StandIn.Session.RebootSensor(done));

            // The boot number of 2 ties the event to this reboot; Single below then also asserts
            // that only one reboot event is held.
            StandInSession.WaitFor(() => Events(log).Any(e => e.CaptionTextKey == TextKey.IDS_SystemLog_Event_Reboot && e.BootNumber == 2), "the reboot's event");
            LogEvent reboot = Events(log).Single(e => e.CaptionTextKey == TextKey.IDS_SystemLog_Event_Reboot);
            Assert.Equal(TextKey.IDS_PrintSpec_Event_Boot, reboot.CategoryTextKey);
            // The log's event table resolves the event's ID to the same caption key the event
            // carries.
            Assert.Equal(TextKey.IDS_SystemLog_Event_Reboot, log.EventTable[reboot.ID]);

            ManualResetEvent cleared = new ManualResetEvent(false);
            Action onCleared = () => cleared.Set();
            // LogCleared is subscribed before the reset so its answer can't be missed, and removed
            // afterwards so the handler doesn't outlive this step.
            log.LogCleared += onCleared;
            _StandIn.Session.ResetSystemDebugLog();
            Assert.True(cleared.WaitOne(WAIT_MSEC), "The reset was not answered");
            log.LogCleared -= onCleared;

            Assert.Empty(Events(log));
        }

        private static List<LogEvent> Events(SystemDebugLogService log)
        {
            // The dispatched copy is disposed as soon as its items are copied into a plain list.
            using (DispatchedBulkObservableCollection<LogEvent> events = log.GetEventsDispatchedCopy())
                return events.ToList();
        }

        [Fact]
        public void ConfigurationReset_PutsTheSensorsSettingsBack_AndBothResetsKeepTheSensorsUserInTheProfile()
        {
            // The user is added on the sensor before the session starts, so the session's first
            // read of the profile includes it.
            _StandIn.Sensor.AddUser("admin", "pw");
            _StandIn.StartSession();
            Func<bool> hasTheUser = () => _StandIn.Session.UserProfile.Users.Any(u => u.Name == "admin" && u.IsFullUser);
            Action loseTheUser = () =>
            {
                // Blanking the sensor's profile value makes the session drop the user, so each
                // reset that follows must be seen to bring the user back.
                _StandIn.State.Set("Sensor.System.UserProfile", "");
                StandInSession.WaitFor(() => !hasTheUser(), "the profile without the user");
            };
            // A non-default port is written first so the configuration reset has something to
            // change back. The sensor's state is checked to hold it before the reset.
            _StandIn.Session.FTPServerPortNumber.PendingValue = 2121;
            _StandIn.Session.FTPServerPortNumber.PushValueToServer();
            StandInSession.WaitFor(() => !_StandIn.Session.FTPServerPortNumber.IsRequestPending, "the port number to be written");
            Assert.True(_StandIn.State.TryGet("Sensor.Communications.FTP.ServerPortNumber", out string written) && written == "2121");
            loseTheUser();
            Completes(done => _StandIn.Session.ConfigurationReset(done));

            // The reset value reaches the session after the callback, so both the port and the
            // user are waited for.
            StandInSession.WaitFor(() => _StandIn.Session.FTPServerPortNumber.ActualValue == 21, "the port number to be reset");
            StandInSession.WaitFor(hasTheUser, "the user to be put back by the configuration reset");

            // The user profiles screen's Reset: the profile's defaults, with the user.
            loseTheUser();
            // ResetUserProfileFeatures takes no callback, so the return of the user is what the
            // test waits for.
            _StandIn.Session.ResetUserProfileFeatures();
            StandInSession.WaitFor(hasTheUser, "the user to be put back by the profile's reset");
        }

        [Fact]
        public void EthernetSettingsUpdate_ReachesTheSensorAndComesBack()
        {
            _StandIn.StartSession();
            // The descriptor's current address is sent as both the sensor's address and its
            // gateway, and only the mask is checked on the sensor.
            string loopback = _StandIn.Descriptor.IPAddress.Text;
            Completes(done => _StandIn.Session.EthernetSettingsUpdate(loopback, "255.255.0.0", loopback, done));

            Assert.True(_StandIn.State.TryGet("Sensor.Communications.Ethernet.SubnetMask", out string mask) && mask == "255.255.0.0");
            StandInSession.WaitFor(() => _StandIn.Session.GatewayValue.ActualValue == loopback, "the session's gateway value");
        }

        [Fact]
        public void RWCCalibrations_GivesTheCalibrationsStoredOnTheSensorWithRoomForTwentyPoints()
        {
            _StandIn.StartSession();
            RWCCalibrations calibrations = new RWCCalibrations();

            // ActualValue is turned into an array for ReadBytes, which parses the calibration
            // block the sensor stores.
            calibrations.ReadBytes(_StandIn.Session.RWCCalibrations.ActualValue.ToArray());

            Assert.Equal(2, calibrations.GetNumberOfCalibrations());
            CalibrationPointList first = calibrations.GetCalibrationPointList(0);
            Assert.Equal(1u, first.SlotID);
            Assert.True(first.Is_Calibration_Feedback_Computed);
            Assert.Equal(4u, first.NumberOfValidPoints);
            // Only the first four points are valid; the rest of the twenty are checked separately
            // below.
            Assert.Equal(new[] { 0f, 32f, 32f, 0f }, first.CalibrationPoints.Take(4).Select(p => p.PixelLocationX));
            Assert.Equal(new[] { 0f, 0f, 12f, 12f }, first.CalibrationPoints.Take(4).Select(p => p.RWCLocationY));
            // The point an added point takes: the first after the valid ones, of the twenty.
            Assert.Equal(20, first.CalibrationPoints.Count);
            Assert.Equal("P5", first.CalibrationPoints[4].PointName);
            Assert.Equal(CalibrationPoint.PointStatus.NA, first.CalibrationPoints[4].Status);
            Assert.Equal(4u, calibrations.GetCalibrationPointList(1).NumberOfValidPoints);
        }

        [Fact]
        public void CalibrationState_IsUninitializedWhileNoCalibrationIsEdited()
        {
            _StandIn.StartSession();
            LiveDeviceStatusService status = _StandIn.Session.LiveDeviceStatusService;
            Assert.Equal(SensorCalibrationState.Uninitialized, status.CalibrationState);

            // Starting an edit of slot 1 moves the live status to SelectingPoints, and aborting
            // moves it back to Uninitialized.
            _StandIn.Session.SetEditCalibrationCommand(TransformModeType.FourPointLinear, ImagePointsModeType.Manual, 1);
            StandInSession.WaitFor(() => status.CalibrationState == SensorCalibrationState.SelectingPoints, "the sensor to select points");
            _StandIn.Session.SetAbortCalibrationCommand();

            StandInSession.WaitFor(() => status.CalibrationState == SensorCalibrationState.Uninitialized, "the sensor to end the edit");
        }

        [Fact]
        public void ApplyCalibrationChanges_KeepsTheUsersPointsInTheEditedSlot_WithTheFeedbackOfTheirFit()
        {
            _StandIn.StartSession();
            LiveDeviceStatusService status = _StandIn.Session.LiveDeviceStatusService;
            ConcurrentQueue<SensorCalibrationState> states = new ConcurrentQueue<SensorCalibrationState>();
            // Each change of CalibrationState is queued, so the exact sequence over both
            // calibrations can be checked at the end.
            status.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CalibrationState")
                    states.Enqueue(status.CalibrationState);
            };
            // Calibrates slot 2 from five points whose real-world points are their pixel points
            // halved, the last one's real-world Y moved off by the offset.
            Func<float, CalibrationPointList> calibrate = offset =>
            {
                CalibrationUserInput input = new CalibrationUserInput();
                input.SetSpatialUnits(UnitsType.Inches);
                float[] x = { 0, 40, 40, 0, 10 }, y = { 0, 0, 30, 30, 20 };
                for (int point = 0; point < 5; point++)
                    input.AddUserPoint(x[point] / 2, y[point] / 2 + (point == 4 ? offset : 0), x[point], y[point]);
                // The queue's count before the edit. Entering point selection adds one state and
                // leaving it adds another, which the two waits count.
                int count = states.Count;
                _StandIn.Session.SetEditCalibrationCommand(TransformModeType.FourPointLinear, ImagePointsModeType.Manual, 2);
                StandInSession.WaitFor(() => states.Count == count + 1, "the sensor to select points");
                _StandIn.Session.ApplyCalibrationChanges(input.GetBytes());
                StandInSession.WaitFor(() => states.Count == count + 2, "the sensor to end the edit");
                // The sensor keeps the calibrations as a hex string, which is turned back into
                // bytes to read them.
                Assert.True(_StandIn.State.TryGet("Sensor.System.Calibration.RWCCalibrations", out string block));
                RWCCalibrations calibrations = new RWCCalibrations();
                calibrations.ReadBytes(ValueText.FromHex(block));
                // Takes the block's second list; the earlier test found the first list is slot
                // 1's.
                return calibrations.GetCalibrationPointList(1);
            };

            // The exact fit runs first, then the one with an offset, so the queue holds two pairs
            // of SelectingPoints and Uninitialized.
            CalibrationPointList fitting = calibrate(0), off = calibrate(1);

            Assert.Equal(new[] { SensorCalibrationState.SelectingPoints, SensorCalibrationState.Uninitialized, SensorCalibrationState.SelectingPoints, SensorCalibrationState.Uninitialized }, states.ToArray());
            Assert.True(fitting.Is_Calibration_Feedback_Computed);
            Assert.Equal(UnitsType.Inches, fitting.Calibration_UnitsSpatial);
            Assert.Equal(5u, fitting.NumberOfValidPoints);
            Assert.Equal(new[] { 0f, 40f, 40f, 0f, 10f }, fitting.CalibrationPoints.Take(5).Select(p => p.PixelLocationX));
            Assert.Equal(0.5, fitting.Calibration_ScalingMultiplier, 4);
            Assert.Equal(0, fitting.Calibration_Error_Max, 4);
            // Moving one real-world Y by 1 makes the fit inexact. The largest error then exceeds
            // 0.1, and it is the moved fifth point's own error.
            Assert.True(off.Calibration_Error_Max > 0.1f);
            Assert.Equal(off.Calibration_Error_Max, off.CalibrationPoints[4].Computed_Error);
        }
    }
}
