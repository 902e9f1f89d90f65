namespace BelveTor.Model.Values
{
    /// <summary>
    /// A move of the part found against its taught place: offset in x and y and rotation (degrees),
    /// sent as "dx,dy,dtheta".
    /// </summary>
    public class TransrotValue : DataValue<TransrotValue.Transrot_T>
    {
        public class Transrot_T
        {
            public float dx, dy, dtheta;

            /// <summary>The point the rotation turns about; sent after dtheta when the sensor gives it.</summary>
            public float rotX, rotY;
        }

        public TransrotValue(string textID) : base(textID)
        {
        }

        protected override string Format(Transrot_T value)
        {
            return value == null ? "" : RecordListValue<Transrot_T>.FormatFields(value.dx, value.dy, value.dtheta);
        }

        protected override Transrot_T Parse(string text)
        {
            float[] fields = RecordListValue<Transrot_T>.ParseFields(text);
            return new Transrot_T { dx = fields[0], dy = fields[1], dtheta = fields[2],
                rotX = fields.Length > 4 ? fields[3] : 0, rotY = fields.Length > 4 ? fields[4] : 0 };
        }
    }
}
