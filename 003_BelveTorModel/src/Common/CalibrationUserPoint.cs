namespace BelveTor.Model.Common
{
    /// <summary>
    /// A real-world location the user gives for a calibration point.
    /// </summary>
    public class CalibrationUserPoint
    {
        public CalibrationUserPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }
}
