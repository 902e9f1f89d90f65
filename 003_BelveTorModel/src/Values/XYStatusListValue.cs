namespace BelveTor.Model.Values
{
    /// <summary>
    /// A profile along a path region: one record "x,y,status" per point, x along the path. The
    /// cursor index marks the point the user looks at (-1 for none).
    /// </summary>
    public class XYStatusListValue : RecordListValue<XYStatusListValue.XYStatus_T>
    {
        public class XYStatus_T
        {
            public float x, y;
            public int status;
        }

        private int _CursorIndex = -1;

        public XYStatusListValue(string textID) : base(textID)
        {
        }

        public int CursorIndex
        {
            get { return _CursorIndex; }
            set
            {
                if (_CursorIndex != value)
                {
                    _CursorIndex = value;
                    FirePropertyChanged("CursorIndex");
                }
            }
        }

        protected override float[] ToFields(XYStatus_T record)
        {
            return new[] { record.x, record.y, record.status };
        }

        protected override XYStatus_T FromFields(float[] fields)
        {
            return new XYStatus_T { x = fields[0], y = fields[1], status = (int)fields[2] };
        }
    }
}
