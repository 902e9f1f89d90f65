using System.Collections.Generic;
using BelveTor.Model.Common;

namespace BelveTor.Services
{
    /// <summary>
    /// The session with a vision sensor (or its emulator), as the screens name it;
    /// SensorSessionService is the one that implements it.
    /// </summary>
    public interface VESessionService : SessionService
    {
        void SetEditCalibrationCommand(TransformModeType transformMode, ImagePointsModeType imagePointsMode, uint slot);
        void ApplyCalibrationChanges(List<byte> calibrationUserInput);
        void SetAbortCalibrationCommand();
    }
}
