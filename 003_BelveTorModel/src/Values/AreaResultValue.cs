namespace BelveTor.Model.Values
{
    /// <summary>
    /// The blobs a tool found, each "area,perimeter,compactness,major axis length,minor axis
    /// length,eccentricity,smallest radius,largest radius,major axis angle".
    /// </summary>
    public class AreaResultValue : RecordListValue<AreaResultValue.AreaBlob_T>
    {
        /// <summary>
        /// One connected area (blob) a tool found, in image pixels and degrees.
        /// </summary>
        public class AreaBlob_T
        {
            public float PixelArea, Perimeter, Compactness, MajorAxisLength, MinorAxisLength, Eccentricity,
                RadiusRangeLower, RadiusRangeUpper, MajorAxisAngle;
        }

        public AreaResultValue(string textID) : base(textID)
        {
        }

        protected override float[] ToFields(AreaBlob_T record)
        {
            return new[]
            {
                record.PixelArea, record.Perimeter, record.Compactness, record.MajorAxisLength, record.MinorAxisLength,
                record.Eccentricity, record.RadiusRangeLower, record.RadiusRangeUpper, record.MajorAxisAngle,
            };
        }

        protected override AreaBlob_T FromFields(float[] fields)
        {
            return new AreaBlob_T
            {
                PixelArea = fields[0], Perimeter = fields[1], Compactness = fields[2], MajorAxisLength = fields[3],
                MinorAxisLength = fields[4], Eccentricity = fields[5], RadiusRangeLower = fields[6],
                RadiusRangeUpper = fields[7], MajorAxisAngle = fields[8],
            };
        }
    }
}
