namespace BelveTor.Model.Values
{
    /// <summary>
    /// The edges a tool found, each "x,y,angle,polarity": position in image pixels, angle in
    /// degrees, polarity 1 for bright to dark; then "pathX,pathY", the edge's place along the
    /// tool's path, when the sensor sends it.
    /// </summary>
    public class EdgeListValue : RecordListValue<EdgeListValue.Edge_T>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.EdgeList; }
        }

        public class Edge_T
        {
            public float locationInImageCoordsX, locationInImageCoordsY, angleInImageCoordsInDegree;
            public uint polarity;
            public float pathX, pathY;
        }

        public EdgeListValue(string textID) : base(textID)
        {
        }

        protected override float[] ToFields(Edge_T record)
        {
            return new[] { record.locationInImageCoordsX, record.locationInImageCoordsY, record.angleInImageCoordsInDegree, record.polarity, record.pathX, record.pathY };
        }

        protected override Edge_T FromFields(float[] fields)
        {
            return new Edge_T
            {
                locationInImageCoordsX = fields[0], locationInImageCoordsY = fields[1],
                angleInImageCoordsInDegree = fields[2], polarity = (uint)fields[3],
                pathX = fields.Length > 5 ? fields[4] : 0, pathY = fields.Length > 5 ? fields[5] : 0,
            };
        }
    }
}
