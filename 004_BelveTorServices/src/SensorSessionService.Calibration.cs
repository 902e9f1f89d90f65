using System;
using System.Collections.Generic;
using BelveTor.Model.Common;
using BelveTor.Model.Diagnostics;
using BelveTor.Model.Values;

namespace BelveTor.Services
{
    /// <summary>
    /// The sensor's real-world calibrations: the block of those it stores (RWCCalibrations), and
    /// the commands that edit the calibration of a slot (the sensor then selects points), apply
    /// the user's points to it, or abort the edit. The device status tells where the sensor is
    /// (LiveDeviceStatusService.CalibrationState).
    /// </summary>
    public partial class SensorSessionService
    {
        public ByteArrayValue RWCCalibrations
        {
            get { return _RWCCalibrationsValue; }
        }

        /// <summary>
        /// Command the sensor to edit the calibration in the slot
        /// </summary>
        public void SetEditCalibrationCommand(TransformModeType transformMode, ImagePointsModeType imagePointsMode, uint slot)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to SetEditCalibrationCommand when not up and running");
            }

            ((Integer32Value)_EditCalibrationCommandValue.GetParam("Sensor.System.Calibration.Edit.Arguments.TransformMode")).PendingValue = (int)transformMode;
            ((Integer32Value)_EditCalibrationCommandValue.GetParam("Sensor.System.Calibration.Edit.Arguments.ImagePointsMode")).PendingValue = (int)imagePointsMode;
            ((Integer32Value)_EditCalibrationCommandValue.GetParam("Sensor.System.Calibration.Edit.Arguments.Slot")).PendingValue = (int)slot;
            _EditCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
        }

        /// <summary>
        /// Command the sensor to calibrate the slot being edited from the user's points (the
        /// bytes of a CalibrationUserInput)
        /// </summary>
        public void ApplyCalibrationChanges(List<byte> calibrationUserInput)
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to ApplyCalibrationChanges when not up and running");
            }

            ((ByteArrayValue)_ApplyCalibrationCommandValue.GetParam("Sensor.System.Calibration.Apply.Arguments.UserInput")).PendingValue = calibrationUserInput;
            _ApplyCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
        }

        /// <summary>
        /// Command the sensor to end the edit of a calibration, leaving it as it was
        /// </summary>
        public void SetAbortCalibrationCommand()
        {
            if (_Sensor == null)
            {
                throw new Exception("Attempt to SetAbortCalibrationCommand when not up and running");
            }

            _AbortCalibrationCommandValue.ExecuteCommandOnServer(FrameLockType.NoFrameLock);
        }
    }
}
