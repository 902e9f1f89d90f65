using System.Collections.Generic;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A block of bytes (maps, calibration, profiles), sent as hexadecimal text.
    /// </summary>
    public class ByteArrayValue : DataValue<List<byte>>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.BYTE_ARRAY; }
        }

        public ByteArrayValue(string textID) : base(textID)
        {
        }

        /// <summary>
        /// Set while the client holds changes to the bytes that are not yet on the sensor.
        /// </summary>
        public bool truePending { get; set; }

        /// <summary>
        /// The most bytes (characters) the sensor takes for this value.
        /// </summary>
        public uint MaxCharacterCount { get; set; } = uint.MaxValue;

        /// <summary>
        /// The bytes as text: printable ASCII characters as they are, the others as '.', or as
        /// their hex code in angle brackets ("&lt;0D&gt;") when showHex is set.
        /// </summary>
        public static string ToText(byte[] bytes, bool showHex = false)
        {
            return string.Concat(bytes.Select(b => b >= 0x20 && b < 0x7F ? ((char)b).ToString() : showHex ? "<" + b.ToString("X2") + ">" : "."));
        }

        /// <summary>
        /// True when both lists hold the same bytes (two nulls count as equal).
        /// </summary>
        public static bool ValueEquals(List<byte> a, List<byte> b)
        {
            return a == null ? b == null : b != null && a.SequenceEqual(b);
        }

        public bool WithinCharactersLimits(uint characterCount)
        {
            return characterCount <= MaxCharacterCount;
        }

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
