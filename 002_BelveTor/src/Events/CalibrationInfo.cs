namespace BelveTor.Events
{
    /// <summary>
    /// One calibration slot as a tool may choose it.
    /// </summary>
    public class CalibrationInfo
    {
        public int CalibrationId { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; set; }
    }
}
