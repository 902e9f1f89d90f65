namespace BelveTor.Model.Values
{
    /// <summary>
    /// The objects a tool found along its path, each "width,polarity": width in image pixels,
    /// polarity 1 for a bright object; then "pathX", the object's centre along the tool's path,
    /// when the sensor sends it, and "x,y", where the object lies in the image.
    /// </summary>
    public class ObjectListValue : RecordListValue<ObjectListValue.Object_T>
    {
        public class Object_T
        {
            public float widthInImageCoordinate;
            public uint polarity;
            public float pathX;
            public float locationXInImageCoordinate, locationYInImageCoordinate;
        }

        public ObjectListValue(string textID) : base(textID)
        {
        }

        protected override float[] ToFields(Object_T record)
        {
            return new[] { record.widthInImageCoordinate, record.polarity, record.pathX };
        }

        protected override Object_T FromFields(float[] fields)
        {
            return new Object_T { widthInImageCoordinate = fields[0], polarity = (uint)fields[1], pathX = fields.Length > 2 ? fields[2] : 0,
                locationXInImageCoordinate = fields.Length > 4 ? fields[3] : 0, locationYInImageCoordinate = fields.Length > 4 ? fields[4] : 0 };
        }
    }
}
