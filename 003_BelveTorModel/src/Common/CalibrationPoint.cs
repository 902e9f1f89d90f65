namespace BelveTor.Model.Common
{
    /// <summary>
    /// One point of a real-world calibration: where it is in the image (pixels) and in the world
    /// (calibration units), and how the sensor rated it.
    /// </summary>
    public class CalibrationPoint
    {
        public enum PointStatus
        {
            NA,
            Valid,
            Inactive,
            Modified,
        }

        public PointStatus Status { get; set; }

        public string PointName { get; set; }

        public float RWCLocationX { get; set; }

        public float RWCLocationY { get; set; }

        public float PixelLocationX { get; set; }

        public float PixelLocationY { get; set; }

        /// <summary>
        /// The distance between the point and where the computed calibration puts it.
        /// </summary>
        public float Computed_Error { get; set; }
    }
}
