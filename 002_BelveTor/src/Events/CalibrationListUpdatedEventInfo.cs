/*
 * Carries the calibration-mode flag and the calibration slots, which are appended one at a time
 * through AddCalibrationInfo.
 */
using System.Collections.Generic;

namespace BelveTor.Events
{
    public class CalibrationListUpdatedEventInfo
    {
        public bool IsCalibrationMode { get; set; }

        public List<CalibrationInfo> CalibrationInfoList { get; private set; }

        public void AddCalibrationInfo(int calibrationId, string name, bool isActive)
        {
            // The list stays null until the first add, so a payload with no slots has null here,
            // not an empty list.
            if (CalibrationInfoList == null)
                CalibrationInfoList = new List<CalibrationInfo>();
            CalibrationInfoList.Add(new CalibrationInfo { CalibrationId = calibrationId, Name = name, IsActive = isActive });
        }
    }
}
