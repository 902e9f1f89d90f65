namespace BelveTor.Model.Values
{
    /// <summary>
    /// The blobs a tool found, each "area,perimeter,compactness,major axis length,minor axis
    /// length,eccentricity,smallest radius,largest radius,major axis angle", then, when the sensor
    /// sends them, "streak start,streak count": where the blob's run lies in the tool's
    /// annotation pixels; then the statistics: centroid, centres of the smallest and largest
    /// radius, bounding box top left and bottom right, each "x,y".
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

            public float StreakStartIndex, StreakCount;

            /// <summary>True when the sensor sent more than the shape figures and the streak.</summary>
            public bool HasStatistics;

            public BelveTor.Model.Common.XYPoint Centroid, MinimumRadiusCenter, MaximumRadiusCenter, BoundingBoxTopLeft, BoundingBoxBottomRight;

            public BelveTor.Model.Common.TransformSettings transformSettings;
        }

        public AreaResultValue(string textID) : base(textID)
        {
        }

        protected override float[] ToFields(AreaBlob_T record)
        {
            return new[]
            {
                record.PixelArea, record.Perimeter, record.Compactness, record.MajorAxisLength, record.MinorAxisLength,
                record.Eccentricity, record.RadiusRangeLower, record.RadiusRangeUpper, record.MajorAxisAngle, record.StreakStartIndex, record.StreakCount,
            };
        }

        protected override AreaBlob_T FromFields(float[] fields)
        {
            return new AreaBlob_T
            {
                PixelArea = fields[0], Perimeter = fields[1], Compactness = fields[2], MajorAxisLength = fields[3],
                MinorAxisLength = fields[4], Eccentricity = fields[5], RadiusRangeLower = fields[6],
                RadiusRangeUpper = fields[7], MajorAxisAngle = fields[8], HasStatistics = fields.Length > 11,
                StreakStartIndex = fields.Length > 10 ? fields[9] : 0, StreakCount = fields.Length > 10 ? fields[10] : 0,
                Centroid = Point(fields, 11), MinimumRadiusCenter = Point(fields, 13), MaximumRadiusCenter = Point(fields, 15),
                BoundingBoxTopLeft = Point(fields, 17), BoundingBoxBottomRight = Point(fields, 19),
            };
        }

        private static BelveTor.Model.Common.XYPoint Point(float[] fields, int at)
        {
            return fields.Length > at + 1 ? new BelveTor.Model.Common.XYPoint(fields[at], fields[at + 1]) : null;
        }
    }
}
