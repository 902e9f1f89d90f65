/*
 * Turns caller requests into command executions on a connected sensor and tears the connection
 * down in StopService. Most command methods follow one pattern: check that _Sensor is set, take a
 * command value held in a field (or look one up on a tool by InstanceIndex), fill its arguments
 * through GetParam and PendingValue, and call ExecuteCommandOnServer only when IsRequestPending is
 * false. Completion callbacks are hooked with AttachOnCompletedAction before execution.
 * StopService sets _Sensor to null, so afterwards most methods here throw until the service is
 * started again.
 */
using System.ComponentModel;
using BelveTor.Model.ScopeServer;
using BelveTor.Model;
using BelveTor.Model.Diagnostics;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    using System;
    using System.Windows;
    using log4net;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public partial class SensorSessionService : ISensorController, INotifyPropertyChanged, IInspectionNotifier
    {
        /// <summary>
        /// Deactivate the active Sensor controller
        /// </summary>
        public void StopService(bool isAborted = false, string abortInfo = "")
        {
            // The sentinel covers the whole stop sequence and is disposed on every exit path,
            // including the early returns below.
            using (new ScopeSentinel(_ScopeChannels.Stop, true)) {
                // A stop is only carried out from the starting or running states; any other state
                // is reported to the scope channels and the method returns without touching the
                // sub-services.
                if (ServiceState != ServiceStateType.SERVICE_STARTING &&
                    ServiceState != ServiceStateType.SERVICE_RUNNING) {
                    _ScopeChannels.SetStopWhenNotRunning();
                    return;
                }

                if (ServiceState == ServiceStateType.SERVICE_SHUTTING_DOWN) {
                    _ScopeChannels.SetStopWhenAlreadyStopping();
                    return;
                }

                // The state is set before any teardown, so a second StopService call made during
                // teardown fails the check above and returns at once.
                ServiceState = ServiceStateType.SERVICE_SHUTTING_DOWN;

                // The status text set here only lasts through teardown; it is replaced by
                // abortInfo near the end.
                if (isAborted) ServiceStatusInfo = "Service is aborting";
                else ServiceStatusInfo = "Service is shutting down";

                // discontinue service pinging 
                _SensorPinger.SendAsyncCancel();
                // Pinging is cancelled and flagged off before the sub-services stop, so no ping is
                // sent during teardown.
                _ScopeChannels.Pinging.State = false;
                // Each dependent service is stopped with the same abort flag, in this order,
                // before any event handlers are detached or the sensor reference is dropped.
                _DeviceDictionaryService.StopService(isAborted);
                _LayoutDictionaryService.StopService(isAborted);
                _LiveDeviceStatusService.StopService(isAborted);
                _RequestHandlerService.StopService(isAborted);
                _ChangeSetCaptureService.StopService(isAborted);
                _SystemDebugLogService.StopService(isAborted);
                _InspectionCaptureService.StopService(isAborted);
                _InspectionLogsCaptureService.StopService(isAborted);
                _MaintenanceService.StopService(isAborted);
                _BackgroundInspectionCaptureService.StopService(isAborted);

                // Note: We must detatch events so host does get the events for these value updates
                // from other services
                if (_InspectionDirectoryValue != null)
                    _InspectionDirectoryValue.ClientRequestCompleted -= OnInspectionDirectoryValueUpdated;
                if (_ModelNumberValue != null)
                    _ModelNumberValue.ClientRequestCompleted -= OnModelNumberValueUpdated;
                if (_AvailableToolListValue != null)
                    _AvailableToolListValue.ClientRequestCompleted -= OnAvailableToolListValueUpdated;
                if (_IndustrialEthernetMapDataValue != null)
                    _IndustrialEthernetMapDataValue.PropertyChanged -= OnIndustrialEthernetMapValueUpdated;
                if (_DataExportMapDataValue != null)
                    _DataExportMapDataValue.PropertyChanged -= OnDataExportMapDataValue_PropertyChanged;
                if (_CompatiblePlatformsValue != null)
                    _CompatiblePlatformsValue.PropertyChanged -= OnCompatiblePlatformsValue_PropertyChanged;
                // User-profile cleanup runs only when the feature flag is set and a profile value
                // exists. The profile object is cleaned up and released, the login name is
                // cleared, and CurrentUser is raised so bindings see the logged-out state.
                if (_FeatureFlags.SupportsFeatureUserProfiles && _UserProfileValue != null)
                {
                    // Detatch events and drop reference to all values before we lose Sensor data tree
                    if (_UserProfileValue != null)
                        _UserProfileValue.PropertyChanged -= OnUserProfileDataValue_PropertyChanged;
                    _UserProfile.Cleanup();
                    _UserProfile = null;
                    _ActiveDescriptor.LoginName = string.Empty;
                    FirePropertyChanged("CurrentUser");
                }

                // The calibration value has two handlers attached, and both are removed here.
                if (_CalibrationSettingsDataValue != null)
                {
                    _CalibrationSettingsDataValue.PropertyChanged -= OnCalibrationSettingsValueUpdated;
                    _CalibrationSettingsDataValue.ClientRequestCompleted -= _CalibrationSettingsDataValue_ClientRequestCompleted;
                }

                // Unbinding and detaching run while _Sensor is still set. Only after that is the
                // reference cleared and Sensor raised, so bound views see a null sensor.
                if (_Sensor != null)
                {
                    UnbindFromWellKnownValues();
                    DetachFixedValueList();
                    DetachInspectionDataValues();
                    _Sensor = null;
                    FirePropertyChanged("Sensor");
                }

                // The command port is closed only if it is connected, so calling stop after a
                // connection loss skips the close.
                if (_CommandPort.IsConnected)
                    _CommandPort.CloseConnection(true);
                // The device type is reset so the next start does not inherit the previous
                // device's identity.
                _DeviceTypeID = "";

                // abortInfo defaults to an empty string, so a normal stop clears the status text
                // and an abort leaves the caller's reason in place.
                ServiceStatusInfo = abortInfo;
                // The descriptor is marked disconnected before it is released, so anything still
                // holding a reference to it sees IsConnected false.
                ActiveDescriptor.IsConnected = false;
                ActiveDescriptor = null;
                // The final state records whether this was an abort. The Running channel is
                // cleared last, after all other teardown.
                ServiceState = isAborted ? ServiceStateType.SERVICE_ABORTED : ServiceStateType.SERVICE_STOPPED;
                _ScopeChannels.Running.State = false;
            }
        }

        /// <summary>
        /// Start auto-exposure on the sensor
        /// </summary>
        public void StartAutoExposure(uint ToolIndex)
        {
            // Every tool command below needs the live data tree, so calling it after StopService,
            // or before a start, throws here.
            if (_Sensor == null)
            {
                throw new Exception("Attempt to StartAutoExposure when not up and running");
            }
            // The tool is found by InstanceIndex, and only the first match is used. If no tool
            // matches, the method returns without sending anything and without an error.
            foreach (var t in _Sensor.Inspection.Tools)
            {
                if (t.InstanceIndex == ToolIndex)
                {
                    // The field is overwritten on each call with the command found on the matched
                    // tool, so it always refers to the most recently targeted tool.
                    _StartAutoExposureCommandValue = t.GetCommandValue("Sensor.Inspection.Tools.Camera.Operations.StartAutoExposure");
                    // A tool without this command, or one whose previous request is still pending,
                    // is skipped silently, so repeated clicks do not queue duplicate requests.
                    if (_StartAutoExposureCommandValue != null && !_StartAutoExposureCommandValue.IsRequestPending)
                        _StartAutoExposureCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
                    break;
                }
            }
        }

        /// <summary>
        /// Starts the barcode tool's learning of the codes in view, as StartAutoExposure does for
        /// the camera.
        /// </summary>
        public void BarcodeAutoLearn(uint ToolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to BarcodeAutoLearn when not up and running");
            }
            // Same lookup as StartAutoExposure, but written with FirstOrDefault. The command value
            // stays local instead of being stored in a field.
            Tool tool = _Sensor.Inspection.Tools.FirstOrDefault(t => t.InstanceIndex == ToolIndex);
            // A missing tool or a missing command both give null, and the send below is then
            // skipped.
            CommandValue command = tool == null ? null : tool.GetCommandValue("Sensor.Inspection.Tools.Barcode.Operations.StartAutoLearn");
            if (command != null && !command.IsRequestPending)
                command.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
        }

        /// <summary>
        /// Mirrors StartAutoExposure on the tool's abort operation: the first tool with a matching
        /// InstanceIndex, with the result stored in _AbortAutoExposureCommandValue.
        /// </summary>
        public void AbortAutoExposure(uint ToolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to AbortAutoExposure when not up and running");
            }
            foreach(var t in _Sensor.Inspection.Tools)
            {
                if (t.InstanceIndex == ToolIndex)
                {
                    _AbortAutoExposureCommandValue = t.GetCommandValue("Sensor.Inspection.Tools.Camera.Operations.AbortAutoExposure");
                    if (_AbortAutoExposureCommandValue != null && !_AbortAutoExposureCommandValue.IsRequestPending)
                        _AbortAutoExposureCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors StartAutoExposure on the tool's undo operation. It sends nothing if no tool
        /// matches or a request is already pending.
        /// </summary>
        public void UndoAutoExposure(uint ToolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to UndoAutoExposure when not up and running");
            }
            foreach(var t in _Sensor.Inspection.Tools)
            {
                if (t.InstanceIndex == ToolIndex)
                {
                    _UndoAutoExposureCommandValue = t.GetCommandValue("Sensor.Inspection.Tools.Camera.Operations.UndoAutoExposure");
                    if (_UndoAutoExposureCommandValue != null && !_UndoAutoExposureCommandValue.IsRequestPending)
                        _UndoAutoExposureCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
                    break;
                }
            }
        }

        /// <summary>
        /// Triggers the sensor
        /// </summary>

        public void Snap()
        {
            // An acquisition is requested. On an emulator the image loader is triggered locally
            // instead of sending a command.
            if (_Sensor == null)
            {
                throw new Exception("Attempt to snap when not up and running");
            }

            // The emulator path returns before the trigger command value is used, so that value is
            // not needed in emulator mode.
            if (IsEmulator)
            {
                _ImageLoader.Trigger(false);
                return;
            }

            // While an earlier trigger is still pending, the new request is dropped rather than
            // queued.
            if (!_TriggerImmediateCommandValue.IsRequestPending)
            {
                _TriggerImmediateCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// A match teach is sent to the tool whose InstanceIndex equals ToolIndex, and the same
        /// index is written into the command's ToolIndex argument.
        /// </summary>
        public void Teach(uint ToolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to teach with null sensor");
            }

            foreach (var t in _Sensor.Inspection.Tools)
            {
                if (t.InstanceIndex == ToolIndex)
                {
                    // If the matched tool has no teach command, the loop ends and nothing is sent.
                    _TeachCommandValue = t.GetCommandValue("Sensor.Inspection.Tools.Match.Operations.Teach");
                    if (_TeachCommandValue == null)
                        break;
                    // The argument is set only if the parameter exists. The command is still
                    // executed when it is missing.
                    var v = (Integer32Value)_TeachCommandValue.GetParam("Sensor.Inspection.Tools.Match.Operations.Teach.Arguments.ToolIndex");
                    if (v != null)
                        v.PendingValue = (int)ToolIndex;
                    // Execution here has no IsRequestPending check and passes no frame-lock
                    // argument, so ExecuteCommandOnServer's default frame lock applies.
                    _TeachCommandValue.ExecuteCommandOnServer();
                    break;
                }

            }
        }

        /// <summary>
        /// The reference anchor is set on the first tool whose InstanceIndex matches. Unlike the
        /// methods above, there is no null check on _Sensor.
        /// </summary>
        public void SetReferenceAnchor(uint toolIndex)
        {
            foreach (var t in _Sensor.Inspection.Tools)
            {
                if (t.InstanceIndex == toolIndex)
                {
                    _SetReferenceAnchorCommandValue = t.GetCommandValue("Sensor.Inspection.Tools.Base.Operations.SetReferenceAnchor");
                    if (_SetReferenceAnchorCommandValue == null)
                    {
                        break;
                    }
                    // A pending request makes the call a no-op instead of re-sending.
                    if (_SetReferenceAnchorCommandValue.IsRequestPending)
                    {
                        return;
                    }

                    _SetReferenceAnchorCommandValue.ExecuteCommandOnServer();
                    return;
                }
            }
        }

        public void ResetSystemDebugLog()
        {
            if(_Sensor == null) {
                throw new  Exception("Attempt to ResetSystemDebugLog when not up and running");
            }
            // The debug-log reset needs both a live sensor and a bound command. Each missing piece
            // throws its own message.
            if(_ResetSystemDebugLogCommandValue == null) {
                throw new  Exception("Attempt to ResetSystemDebugLog before command binding completed");
            }
            if(_ResetSystemDebugLogCommandValue != null && !_ResetSystemDebugLogCommandValue.IsRequestPending) {
                // The completion handler is attached before execution. It tells the debug log
                // service whether the reset succeeded, with a null error counting as success.
                AttachOnCompletedAction(_ResetSystemDebugLogCommandValue, error => _SystemDebugLogService.OnLogReset(error == null));
                _ResetSystemDebugLogCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// Product changes are allowed only with a live sensor, a bound by-number command, and no
        /// request pending on it. For example, with _Sensor set but the command still pending, the
        /// result is false.
        /// </summary>
        public bool IsProductChangeAllowed()
        {
            bool result = true;

            if (_Sensor == null)
                return false;

            if (_ProductChangeByNumberCommandValue == null)
                return false;

            if (_ProductChangeByNumberCommandValue.IsRequestPending)
                result = false;
            return result;
        }

        /// <summary>
        /// Change loaded inspection job
        /// </summary>
        public void ProductChange(string inspectionName)
        {
            // This throws when IsProductChangeAllowed is false, so a caller can test that method
            // first to avoid the exception.
            if (!IsProductChangeAllowed())
            {
                throw new Exception("Attempt to ProductChange(byName) when not allowed");
            }

            // A missing argument parameter throws rather than sending the command with a stale
            // name.
            var inspectionNameArg = (StringValue)_ProductChangeByNameCommandValue.GetParam("Sensor.System.ProductChange.ChangeByName.Arguments.InspectionName");
            if (inspectionNameArg == null)
                throw new Exception("Attempt to access method argument failed");
            inspectionNameArg.PendingValue = inspectionName;

            Log.DebugFormat("Sending product change: {0}", inspectionName);
            // The name is written into the argument before this check, so a skipped send still
            // leaves the new value pending on the parameter.
            if (_ProductChangeByNameCommandValue != null && !_ProductChangeByNameCommandValue.IsRequestPending)
            {
                
                _ProductChangeByNameCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }
        /// <summary>
        /// Change loaded inspection job
        /// </summary>
        public void ProductChange(ushort inspectionNumber)
        {
            // Uses the same gate as the by-name overload, and then sends through the by-number
            // command checked by that gate.
            if (!IsProductChangeAllowed())
            {
                throw new Exception("Attempt to ProductChange(byNumber) when not allowed");
            }

            var inspectionNumberArg = (Integer32Value)_ProductChangeByNumberCommandValue.GetParam("Sensor.System.ProductChange.ChangeByNumber.Arguments.InspectionNumber");
            if (inspectionNumberArg == null)
                throw new Exception("Attempt to access method argument failed");
            // The ushort slot number widens implicitly into the 32-bit argument, so the full range
            // of 0 to 65535 is kept.
            inspectionNumberArg.PendingValue = inspectionNumber;

            Log.DebugFormat("Sending product change: {0}", inspectionNumber);
            if (_ProductChangeByNumberCommandValue != null && !_ProductChangeByNumberCommandValue.IsRequestPending)
            {
                
                _ProductChangeByNumberCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }
        /// <summary>
        /// Command the sensor to save a new inspection as of the current sensor configuration
        /// </summary>
        public void AddInspection()
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to AddInspection when not up and running");
            }

            Log.Debug("Sending Sensor.Inspection.AddInspection");
            // Without a bound command, or with a request already pending, nothing is sent and no
            // error is raised.
            if (_AddInspectionCommandValue != null && !_AddInspectionCommandValue.IsRequestPending)
            {
                _AddInspectionCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// Command the sensor to create a new inspection to save (but do not load)
        /// </summary>
        public void AddNewInspection(ushort inspectionNumber, string inspectionName, Action<CommandValueException> onComplete = null)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to AddNewInspection when not up and running");
            }

            Log.Debug("Sending Sensor.Inspection.AddNewInspection");

            // The InspectionNumber and InspectionName arguments are both required. A missing
            // parameter throws before anything is sent.
            var inspectionNumberArg = (Integer32Value)_AddNewInspectionCommandValue.GetParam("Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionNumber");
            if (inspectionNumberArg == null)
                throw new Exception("Attempt to access method argument failed");
            // The slot number passes through short before it is assigned. Values up to 32767 stay
            // unchanged, while in an unchecked context larger ones become negative: 40000 becomes
            // -25536.
            inspectionNumberArg.PendingValue = (short)inspectionNumber;

            var inspectionNameArg = (StringValue)_AddNewInspectionCommandValue.GetParam("Sensor.System.ProductChange.AddNewInspection.Arguments.InspectionName");
            if (inspectionNameArg == null)
                throw new Exception("Attempt to access method argument failed");
            inspectionNameArg.PendingValue = inspectionName;

            // The completion action is attached only when a callback is supplied.
            if (onComplete != null)
            {
                AttachOnCompletedAction(_AddNewInspectionCommandValue, onComplete);
            }

            if (_AddNewInspectionCommandValue != null && !_AddNewInspectionCommandValue.IsRequestPending)
            {
                _AddNewInspectionCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// Command the sensor to save a new inspection as of the current sensor configuration
        /// </summary>
        public void AddInspection(Action<CommandValueException> onComplete)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to AddInspection when not up and running");
            }

            Log.Debug("Sending Sensor.Inspection.AddInspection");

            // Unlike AddNewInspection, the callback is attached unconditionally, and it is
            // attached even when the send below is skipped because a request is pending.
            AttachOnCompletedAction(_AddInspectionCommandValue, onComplete);

            if (_AddInspectionCommandValue != null && !_AddInspectionCommandValue.IsRequestPending)
            {
                _AddInspectionCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// The short form always pulls the inspection directory from the server once the removal
        /// completes.
        /// </summary>
        public void RemoveInspection(ushort inspectionNumber, Action<CommandValueException> onComplete)
        {
            RemoveInspection(inspectionNumber, true, onComplete);
        }

        /// <summary>
        /// Removes one inspection slot. If pullFromServerOnComplete is set, the inspection
        /// directory is refreshed after the caller's callback runs.
        /// </summary>
        public void RemoveInspection(ushort inspectionNumber, bool pullFromServerOnComplete, Action<CommandValueException> onComplete)
        {

            if (_Sensor == null)
            {
                throw new Exception("Attempt to RemoveInspection when not up and running");
            }

            var inspectionNumberArg = (Integer32Value)_RemoveInspectionCommandValue.GetParam("Sensor.System.ProductChange.RemoveInspection.Arguments.InspectionNumber");
            if (inspectionNumberArg == null)
                throw new Exception("Attempt to access method argument failed");
            inspectionNumberArg.PendingValue = inspectionNumber;

            Log.Debug("Sending Sensor.System.ProductChange.RemoveInspection");

            // The directory value is captured now, so the completion callback refreshes the same
            // object even if the field is later reassigned.
            var inspectionDir = _InspectionDirectoryValue;
            // The wrapper is attached before execution. It calls the caller's callback first with
            // the command's error, then optionally refreshes the directory.
            AttachOnCompletedAction(_RemoveInspectionCommandValue, removeError =>
            {
                if (onComplete != null)
                    onComplete(removeError);
                // The refresh runs whether or not the removal reported an error.
                if (pullFromServerOnComplete && inspectionDir != null)
                    inspectionDir.PullValueFromServer();
            });

            if (_RemoveInspectionCommandValue != null && !_RemoveInspectionCommandValue.IsRequestPending)
            {

                _RemoveInspectionCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// The slots are removed one at a time, each removal starting only after the previous one
        /// completes. onComplete is called once, with null after the last success or with the first
        /// error. For slots [3, 5, 7], slot 3 is removed, then 5, then 7, and then onComplete(null)
        /// is called.
        /// </summary>
        public void RemoveInspections(IEnumerable<ushort> inspectionNumbers, Action<CommandValueException> onComplete)
        {
            // The input is copied, so later changes to the caller's sequence do not affect the
            // run. The list shrinks from the front as slots are taken.
            List<ushort> queue = new List<ushort>(inspectionNumbers);

            ushort targetSlot;
            Action processNext = null;
            Action<CommandValueException> onItemComplete = null;

            // The next slot is taken off the head of the queue and removed without a per-item
            // directory refresh. onItemComplete continues the chain.
            processNext = () =>
            {
                targetSlot = queue[0];

                queue.RemoveAt(0);

                RemoveInspection(targetSlot, false, onItemComplete);
            };

            // The two lambdas refer to each other through locals that are first set to null, which
            // lets each capture the other before both are assigned.
            onItemComplete = itemException =>
            {
                // On the first failure the chain stops. Slots still in the queue are not removed,
                // and the error is passed to onComplete.
                if (itemException != null)
                {
                    onComplete(itemException);
                    return;
                }

                // When the queue is empty, the slot just completed was the last one, so success is
                // reported.
                if (queue == null || queue.Count == 0)
                {
                    onComplete(null);
                    return;
                }

                processNext();
            };

            // Empty input reports success at once without sending any command.
            if (queue.Count == 0)
            {
                onComplete(null);
                return;
            }

            processNext();
        }

        /// <summary>
        /// Upload a job file to the sensor
        /// </summary>
        public BelveTor.Model.MaintenanceOperationEventType UploadInspection(ushort inspectionNumber, byte[] buffer)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to UploadInspection when Sensor not up and running");
            }
            // The upload runs synchronously through the maintenance service, and its status is
            // returned unchanged.
            try
            {
                var status = _MaintenanceService.UploadInspectionToSensor(inspectionNumber, buffer);
                return status;
            }
            catch (Exception)
            {
                Log.ErrorFormat("UploadInspectionToSensor failure: {0}", inspectionNumber);
                // The slot number is logged and the exception is rethrown with its original stack
                // trace.
                throw;
            }
        }

        /// <summary>
        /// Download a job file to the sensor
        /// </summary>
        public byte[] DownloadInspection(ushort inspectionNumber)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to DownloadInspection when Sensor not up and running");
            }

            // The maintenance service can return null. That is logged and passed to the caller,
            // who must handle a null buffer.
            byte[] buffer = _MaintenanceService.DownloadInspectionFromSensor(inspectionNumber);
            if (buffer == null)
            {
                Log.Error("Got null byte buffer...");
            }
            else
            {
                Log.ErrorFormat("Got byte buffer, length is:{0}", buffer.Length);
            }
            // The result is null or the downloaded bytes. No exception is raised for a null
            // result.
            return buffer;
        }

        /// <summary>
        /// Copy an inspection to the sensor
        /// </summary>
        public bool CopyInspection(ushort sourceSlotNum, ushort destinationSlotNum, string newName, Action<CommandValueException> onComplete)
        {
            Log.Debug("Sending Sensor.System.ProductChange.CopyInspection");

            // The command and directory are held in locals, so the completion callback uses these
            // objects even if the fields change. If either is missing, the method returns false
            // without sending.
            var cmd = _CopyInspectionCommandValue;
            var inspectionDir = _InspectionDirectoryValue;

            if (cmd == null)
                return false;
            if (inspectionDir == null)
                return false;

            var sourceArg = (Integer32Value)cmd.GetParam("Sensor.System.ProductChange.CopyInspection.Arguments.InspectionNumberSource");
            var destArg = (Integer32Value)cmd.GetParam("Sensor.System.ProductChange.CopyInspection.Arguments.InspectionNumberDestination");
            var nameArg = (StringValue)cmd.GetParam("Sensor.System.ProductChange.CopyInspection.Arguments.InspectionName");
            if (sourceArg == null || destArg == null || nameArg == null) {
                Log.Error("Could not get source and destination slot parameter values");
                return false;
            }
            sourceArg.PendingValue = sourceSlotNum;
            destArg.PendingValue = destinationSlotNum;
            nameArg.PendingValue = newName;

            // After the copy completes, the callback waits up to two seconds for any pending
            // directory request to finish, calls onComplete with the copy error, and then pulls a
            // fresh directory.
            AttachOnCompletedAction(cmd, copyError =>
            {
                // SpinUntil returns false on timeout, but the result is ignored here, so the
                // callback continues after two seconds either way.
                SpinWait.SpinUntil(() => !inspectionDir.IsRequestPending, TimeSpan.FromSeconds(2));
                onComplete(copyError);
                inspectionDir.PullValueFromServer();
            });

            // The command is executed without an IsRequestPending check. True means the request
            // was issued.
            cmd.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            return true;
        }

        /// <summary>
        /// Move an inspection to the sensor
        /// </summary>
        public bool MoveInspection(ushort sourceSlotNum, ushort destinationSlotNum)
        {
            // The arguments are fetched without a null check on the command value, and a missing
            // parameter makes the method return false.
            var sourceArg = (Integer32Value)_MoveInspectionCommandValue.GetParam("Sensor.System.ProductChange.MoveInspection.Arguments.InspectionNumberSource");
            var destArg = (Integer32Value)_MoveInspectionCommandValue.GetParam("Sensor.System.ProductChange.MoveInspection.Arguments.InspectionNumberDestination");
            if (sourceArg == null || destArg == null) {
                Log.Error("Could not get source and destination slot parameter values");
                return false;
            }
            sourceArg.PendingValue = sourceSlotNum;
            destArg.PendingValue = destinationSlotNum;
            Log.Debug("Sending Sensor.System.ProductChange.MoveInspection");
            if (_MoveInspectionCommandValue != null && !_MoveInspectionCommandValue.IsRequestPending)
                _MoveInspectionCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            // True means the arguments were set. It is also returned when the send was skipped
            // because a request was already pending.
            return true;
        }

        /// <summary>
        /// Rename an inspection to the sensor
        /// </summary>
        public bool RenameInspection(ushort slotNum, string newName, Action<CommandValueException> onComplete)
        {
            // Renames the inspection in slotNum. A missing argument parameter returns false before
            // any callback is attached.
            var slotArg = (Integer32Value)_RenameInspectionCommandValue.GetParam("Sensor.System.ProductChange.ChangeInspectionName.Arguments.InspectionNumber");
            var nameArg = (StringValue)_RenameInspectionCommandValue.GetParam("Sensor.System.ProductChange.ChangeInspectionName.Arguments.InspectionName");
            if (slotArg == null || nameArg == null) {
                Log.Error("Could not get source and destination slot parameter values");
                return false;
            }
            slotArg.PendingValue = slotNum;
            nameArg.PendingValue = newName;
            Log.Debug("Sending Sensor.System.ProductChange.ChangeInspectionName");
            // The callback is attached even if the send below is skipped because a request is
            // pending.
            AttachOnCompletedAction(_RenameInspectionCommandValue, onComplete);
            if (_RenameInspectionCommandValue != null && !_RenameInspectionCommandValue.IsRequestPending)
                _RenameInspectionCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            // As with MoveInspection, true does not mean the command was sent in this call.
            return true;
        }

        /// <summary>
        /// Get the list of in-slot inspections from the Sensor
        /// </summary>
        public List<uint> DownloadInspectionSlotList()
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to DownloadInspectionSlotList when Sensor not up and running");
            }

            // The slot list may come back null. That is logged and returned as null.
            List<uint> list = _MaintenanceService.DownloadInspectionSlotListFromSensor();
            if (list == null)
            {
                Log.Error("Got null inspection list");
            }
            else
            {
                Log.ErrorFormat("Got inspection list, length is:{0}", list.Count);
            }
            return list;
        }

        /// <summary>
        /// Command the sensor to add the typed tool
        /// </summary>
        public void AddTool(string toolTypeName)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to AddTool when not up and running");
            }

            // If the ToolType parameter is not an enumeration value, nothing is sent and no error
            // is raised.
            var valPending = _AddToolCommandValue.GetParam("Sensor.Inspection.AddTool.Arguments.ToolType") as EnumerationValue;
            if (valPending != null)
            {
                // The entry is chosen by exact TextID. First throws InvalidOperationException when
                // no entry matches toolTypeName.
                valPending.PendingValue = valPending.PossibleEntries.First(o => o.TextID == toolTypeName);
                Log.DebugFormat("Sending Sensor.Inspection.AddTool: {0}", toolTypeName);
                // Tool edits are sent with PreFrameLock, unlike the NoFrameLock used by most
                // commands in this class.
                _AddToolCommandValue.ExecuteCommandOnServer(FrameLockType.PreFrameLock);
            }
        }

        /// <summary>
        /// Command the sensor to remove the tool @ toolIndex
        /// </summary>
        public void RemoveTool(int toolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to RemoveTool when not up and running");
            }

            // The inspection number argument is fixed at 1 for remove, remove-all, and copy tool.
            // toolIndex is passed through unchanged.
            int sjobIndex = 1;
            var valToolIndex = _RemoveToolCommandValue.GetParam("Sensor.Inspection.RemoveTool.Arguments.ToolIndex") as Integer32Value;
            var valJobIndex = _RemoveToolCommandValue.GetParam("Sensor.Inspection.RemoveTool.Arguments.InspectionNumber") as Integer32Value;
            if (valToolIndex != null && valJobIndex != null)
            {
                valToolIndex.PendingValue = toolIndex;
                valJobIndex.PendingValue = sjobIndex;
                Log.DebugFormat("Sending Sensor.Inspection.RemoveTool: {0},{1}", toolIndex, sjobIndex);
                // The command is sent only if both argument parameters exist. There is no
                // IsRequestPending check.
                _RemoveToolCommandValue.ExecuteCommandOnServer(FrameLockType.PreFrameLock);
            }
        }
        /// <summary>
        /// Command the sensor to remove all tools from toolIndex
        /// </summary>
        public void RemoveAllToolsFrom(int toolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to RemoveAllToolFrom when not up and running");
            }

            // Same pattern as RemoveTool: inspection number 1, and nothing is sent if either
            // argument parameter is missing.
            int sjobIndex = 1;
            var valToolIndex = _RemoveAllToolsFromCommandValue.GetParam("Sensor.Inspection.RemoveAllToolsFrom.Arguments.ToolIndex") as Integer32Value;
            var valJobIndex = _RemoveAllToolsFromCommandValue.GetParam("Sensor.Inspection.RemoveAllToolsFrom.Arguments.InspectionNumber") as Integer32Value;
            if (valToolIndex != null && valJobIndex != null)
            {
                valToolIndex.PendingValue = toolIndex;
                valJobIndex.PendingValue = sjobIndex;
                Log.DebugFormat("Sending Sensor.Inspection.RemoveAllToolFrom: {0},{1}", toolIndex, sjobIndex);
                _RemoveAllToolsFromCommandValue.ExecuteCommandOnServer(FrameLockType.PreFrameLock);
            }
        }

        /// <summary>
        /// Command the Sensor to copy the Tool at @ toolIndex
        /// </summary>
        public void CopyTool(int toolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to CopyTool when not up and running");
            }

            // Same pattern as RemoveTool, with the copy sent for the tool at toolIndex in
            // inspection 1.
            int sjobIndex = 1;
            var valToolIndex = _CopyToolCommandValue.GetParam("Sensor.Inspection.CopyTool.Arguments.ToolIndex") as Integer32Value;
            var valJobIndex = _CopyToolCommandValue.GetParam("Sensor.Inspection.CopyTool.Arguments.InspectionNumber") as Integer32Value;
            if (valToolIndex != null && valJobIndex != null)
            {
                valToolIndex.PendingValue = toolIndex;
                valJobIndex.PendingValue = sjobIndex;
                Log.DebugFormat("Sending Sensor.Inspection.CopyTool: {0},{1}", toolIndex, sjobIndex);
                _CopyToolCommandValue.ExecuteCommandOnServer(FrameLockType.PreFrameLock);
            }
        }

        /// <summary>
        /// The tool at sourceToolIndex is moved to targetToolIndex. The caller uses zero-based
        /// indices, which are shifted to one-based values on the command.
        /// </summary>
        public void MoveTool(int sourceToolIndex, int targetToolIndex)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to MoveTool when not up and running");
            }

            var sourceArg = _MoveToolCommandValue.GetParam("Sensor.Inspection.MoveTool.Arguments.SourceIndex") as Integer32Value;
            var targetArg = _MoveToolCommandValue.GetParam("Sensor.Inspection.MoveTool.Arguments.TargetIndex") as Integer32Value;
            if (sourceArg != null && targetArg != null)
            {
                // For a move from index 0 to index 2, the command receives SourceIndex 1 and
                // TargetIndex 3. The log line below shows the unshifted values.
                sourceArg.PendingValue = sourceToolIndex + 1;
                targetArg.PendingValue = targetToolIndex + 1;
                Log.DebugFormat("Sending Sensor.Inspection.MoveTool: SourceIndex:{0}, TargetIndex{1}", sourceToolIndex, targetToolIndex);
                _MoveToolCommandValue.ExecuteCommandOnServer(FrameLockType.PreFrameLock);
            }
        }

        /// <summary>
        /// Publishing needs a live sensor and a bound publish command. Each missing piece throws
        /// its own message.
        /// </summary>
        public void PublishInspectionLogs()
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to PublishInspectionLogs when not up and running");
            }
            if (_InspectionLogsPublishCommandValue == null)
            {
                throw new Exception("Attempt to PublishInspectionLogs before command binding completed");
            }
            if (_InspectionLogsPublishCommandValue != null && !_InspectionLogsPublishCommandValue.IsRequestPending)
            {
                // The capture service is started with the sensor's captured total (0 when that
                // value is not bound) before the publish command is sent.
                _InspectionLogsCaptureService.BeginPublish(_InspectionLogsTotalCapturedValue == null ? 0 : _InspectionLogsTotalCapturedValue.ActualValue);
                _InspectionLogsPublishCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }

        /// <summary>
        /// Cancels a publish. As with PublishInspectionLogs, a missing sensor or command throws,
        /// and a pending abort request makes the call a no-op.
        /// </summary>
        public void AbortPublishInspectionLogs()
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to AbortPublishInspectionLogs when not up and running");
            }
            if (_InspectionLogsAbortPublishCommandValue == null)
            {
                throw new Exception("Attempt to AbortPublishInspectionLogs before command binding completed");
            }
            if (_InspectionLogsAbortPublishCommandValue != null && !_InspectionLogsAbortPublishCommandValue.IsRequestPending)
            {
                _InspectionLogsAbortPublishCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
            }
        }
    }
}
