using System.Collections.Generic;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A block of bytes (maps, calibration, profiles), sent as hexadecimal text.
    /// </summary>
    public class ByteArrayValue : DataValue<List<byte>>
    {
        public ByteArrayValue(string textID) : base(textID)
        {
        }

        /// <summary>
        /// Set while the client holds changes to the bytes that are not yet on the sensor.
        /// </summary>
        public bool truePending { get; set; }

        protected override string Format(List<byte> value)
        {
            return value == null ? "" : ValueText.ToHex(value);
        }

        protected override List<byte> Parse(string text)
        {
            return new List<byte>(ValueText.FromHex(text));
        }
    }
}
