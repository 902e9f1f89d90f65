/*
 * Holds one named calibration slot as plain settable data: its point list plus the figures that
 * summarise it (spatial units, scaling multiplier, error range, valid-point count), with a flag
 * saying whether those figures were computed.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The points of one real-world calibration stored on the sensor, and what the sensor computed
    /// from them.
    /// </summary>
    public class CalibrationPointList
    {
        public enum PointListStatus
        {
            Active,
            Editing,
            ValidPoints,
        }

        /// <summary>
        /// The list is created once and has only a getter, so callers fill or clear it in place
        /// rather than replace it.
        /// </summary>
        private readonly List<CalibrationPoint> _CalibrationPoints = new List<CalibrationPoint>();

        public List<CalibrationPoint> CalibrationPoints
        {
            get { return _CalibrationPoints; }
        }

        public string Name { get; set; }

        public uint SlotID { get; set; }

        public PointListStatus Status { get; set; }

        /// <summary>
        /// A separate value that nothing here derives from the list, so it can differ from the
        /// count of points with Valid status.
        /// </summary>
        public uint NumberOfValidPoints { get; set; }

        public UnitsType Calibration_UnitsSpatial { get; set; }

        public float Calibration_ScalingMultiplier { get; set; }

        public float Calibration_Error_Min { get; set; }

        public float Calibration_Error_Max { get; set; }

        public bool Is_Calibration_Feedback_Computed { get; set; }
    }
}
