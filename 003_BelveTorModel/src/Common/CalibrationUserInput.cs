using System;
using System.Collections.Generic;
using System.IO;

namespace BelveTor.Model.Common
{
    /// <summary>
    /// The points a user gives for a real-world calibration, as the block sent to the sensor:
    /// units, fit type and point count (16 bits each), then each point's real-world X and Y and
    /// pixel X and Y (32-bit floats).
    /// </summary>
    public class CalibrationUserInput
    {
        public enum CalibrationFitType
        {
            TrianglePlane,
        }

        private readonly List<float[]> _Points = new List<float[]>();
        private UnitsType _Units;
        private CalibrationFitType _FitType;

        public void SetSpatialUnits(UnitsType units)
        {
            _Units = units;
        }

        public void SetFitType(CalibrationFitType fitType)
        {
            _FitType = fitType;
        }

        public void AddUserPoint(float rwcX, float rwcY, float pixelX, float pixelY)
        {
            _Points.Add(new[] { rwcX, rwcY, pixelX, pixelY });
        }

        public List<byte> GetBytes()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((UInt16)_Units);
            writer.Write((UInt16)_FitType);
            writer.Write((UInt16)_Points.Count);
            foreach (float[] point in _Points)
            {
                foreach (float coordinate in point)
                {
                    writer.Write(coordinate);
                }
            }
            writer.Flush();
            return new List<byte>(stream.ToArray());
        }
    }
}
