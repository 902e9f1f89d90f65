namespace BelveTor.Model.Values
{
    /// <summary>
    /// The place a tool was taught at: "x,y,theta" in image pixels and degrees, followed by
    /// "RWC_x,RWC_y,RWC_theta" in real-world units when the sensor is calibrated.
    /// </summary>
    public class AnchorPointValue : DataValue<AnchorPointValue.AnchorPoint_T>
    {
        public class AnchorPoint_T
        {
            public float x, y, theta;
            public float RWC_x, RWC_y, RWC_theta;
            public bool HasRWC;
        }

        public AnchorPointValue(string textID) : base(textID)
        {
        }

        /// <summary>True when the sensor sent the real-world coordinates too.</summary>
        public bool UseRWCValues()
        {
            return ActualValue != null && ActualValue.HasRWC;
        }

        protected override string Format(AnchorPoint_T value)
        {
            if (value == null)
                return "";
            return value.HasRWC
                ? RecordListValue<AnchorPoint_T>.FormatFields(value.x, value.y, value.theta, value.RWC_x, value.RWC_y, value.RWC_theta)
                : RecordListValue<AnchorPoint_T>.FormatFields(value.x, value.y, value.theta);
        }

        protected override AnchorPoint_T Parse(string text)
        {
            float[] f = RecordListValue<AnchorPoint_T>.ParseFields(text);
            bool rwc = f.Length >= 6;
            return new AnchorPoint_T { x = f[0], y = f[1], theta = f[2], HasRWC = rwc,
                RWC_x = rwc ? f[3] : 0, RWC_y = rwc ? f[4] : 0, RWC_theta = rwc ? f[5] : 0 };
        }
    }
}
