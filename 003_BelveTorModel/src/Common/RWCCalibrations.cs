using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The real-world calibrations stored on the sensor, read from its block of bytes
    /// (little-endian): the number of calibrations (16-bit), then each calibration: its slot, its
    /// status (CalibrationPointList.PointListStatus), its units (UnitsType) and whether its
    /// feedback is computed (0 or 1), 16-bit each; its scaling multiplier, smallest and largest
    /// error (32-bit floats); its name (a 16-bit byte count, then the UTF-8 bytes); and its number
    /// of valid points (16-bit), then each of the points it has room for, the valid ones first:
    /// its status (CalibrationPoint.PointStatus, 16-bit), its real-world X and Y, pixel X and Y
    /// and computed error (32-bit floats), and its name (as the calibration's). A point added to
    /// a calibration takes the first point after the valid ones.
    /// </summary>
    public class RWCCalibrations
    {
        /// <summary>The points a calibration has room for.</summary>
        private const int MAX_NUMBER_OF_POINTS = 20;

        private readonly List<CalibrationPointList> _Calibrations = new List<CalibrationPointList>();

        public int GetNumberOfCalibrations()
        {
            return _Calibrations.Count;
        }

        public CalibrationPointList GetCalibrationPointList(int index)
        {
            return _Calibrations[index];
        }

        /// <summary>
        /// Replaces the calibrations with those of the block.
        /// </summary>
        public void ReadBytes(byte[] bytes)
        {
            _Calibrations.Clear();
            BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
            for (int count = reader.ReadUInt16(); count > 0; count--)
            {
                CalibrationPointList calibration = new CalibrationPointList
                {
                    SlotID = reader.ReadUInt16(),
                    Status = (CalibrationPointList.PointListStatus)reader.ReadUInt16(),
                    Calibration_UnitsSpatial = (UnitsType)reader.ReadUInt16(),
                    Is_Calibration_Feedback_Computed = reader.ReadUInt16() != 0,
                    Calibration_ScalingMultiplier = reader.ReadSingle(),
                    Calibration_Error_Min = reader.ReadSingle(),
                    Calibration_Error_Max = reader.ReadSingle(),
                    Name = ReadName(reader),
                    NumberOfValidPoints = reader.ReadUInt16(),
                };
                for (int point = 0; point < MAX_NUMBER_OF_POINTS; point++)
                {
                    calibration.CalibrationPoints.Add(new CalibrationPoint
                    {
                        Status = (CalibrationPoint.PointStatus)reader.ReadUInt16(),
                        RWCLocationX = reader.ReadSingle(),
                        RWCLocationY = reader.ReadSingle(),
                        PixelLocationX = reader.ReadSingle(),
                        PixelLocationY = reader.ReadSingle(),
                        Computed_Error = reader.ReadSingle(),
                        PointName = ReadName(reader),
                    });
                }
                _Calibrations.Add(calibration);
            }
        }

        private static string ReadName(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
        }
    }
}
