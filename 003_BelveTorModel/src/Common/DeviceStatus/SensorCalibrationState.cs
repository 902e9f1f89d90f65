/*
 * Lists the calibration states a sensor can report, numbered from zero in declaration order: the
 * normal steps first, then the calibration errors, then the errors and grayscale results of the
 * image feedback.
 */
namespace BelveTor.Model.Common.DeviceStatus
{
    /// <summary>
    /// Where the sensor is in a calibration, and what went wrong when it failed, as its device
    /// status reports it.
    /// </summary>
    public enum SensorCalibrationState
    {
        /// <summary>
        /// Zero is the default of an unset field of this type; each later member takes the next
        /// number in declaration order, so inserting or reordering members renumbers all that
        /// follow.
        /// </summary>
        Uninitialized = 0,
        IDLE_MODE,
        SelectingPoints,
        ApplyingChanges,
        ApplyingNoCalibration,
        ErrorCalib,
        ErrorCalibFeedback,
        ErrorCalibFeedbackNotComputed,
        ErrorCalibrationInitializing,
        ErrorCalibrationState,
        ErrorCantDistortImage,
        ErrorDisabled,
        ErrorNotEnoughPointsVisible,
        ImageFeedbackErrorCalibrationState,
        ImageFeedbackErrorDistorationAlgorithm,
        ImageFeedbackErrorInGrayscaleTable,
        ImageFeedbackErrorMapToRealUnitsMatrix,
        ImageFeedbackErrorMapToRealUnitsMatrixInverse,
        ImageFeedbackErrorNN_Failure,
        ImageFeedbackErrorNoCalibrationActiveSlot,
        ImageFeedbackErrorNoSelectedCalibrationSlot,
        ImageFeedbackErrorNotDefinedSourceOfRWC_Points,
        ImageFeedbackErrorTooManyPointsNotVisible,
        ImageFeedbackErrorTooManyPointsVisible,
        ImageFeedbackGrayscaleDone,
        ImageFeedbackGrayscaleFull,
        ImageFeedbackGrayscaleValueBlack,
        ImageFeedbackGrayscaleValueWhite,
    }
}
