using System;
using System.Globalization;

namespace BelveTor.Model.Values
{
    public class BooleanValue : DataValue<bool>
    {
        public BooleanValue(string textID) : base(textID)
        {
        }

        protected override string Format(bool value)
        {
            return value ? "1" : "0";
        }

        protected override bool Parse(string text)
        {
            return text.Trim() == "1" || string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Integer16Value : DataValue<short>
    {
        public Integer16Value(string textID) : base(textID)
        {
        }

        protected override string Format(short value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override short Parse(string text)
        {
            return short.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class Integer32Value : DataValue<int>
    {
        public Integer32Value(string textID) : base(textID)
        {
        }

        protected override string Format(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override int Parse(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class Uint16Value : DataValue<ushort>
    {
        public Uint16Value(string textID) : base(textID)
        {
        }

        protected override string Format(ushort value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override ushort Parse(string text)
        {
            return ushort.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class Uint32Value : DataValue<uint>
    {
        public Uint32Value(string textID) : base(textID)
        {
        }

        protected override string Format(uint value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override uint Parse(string text)
        {
            return uint.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A time on the sensor, in clock ticks since it booted.
    /// </summary>
    public class TimeStampValue : DataValue<ulong>
    {
        public TimeStampValue(string textID) : base(textID)
        {
        }

        protected override string Format(ulong value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        protected override ulong Parse(string text)
        {
            return ulong.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The definition (input, output, ...) of one discrete I/O pin, as the sensor numbers it.
    /// </summary>
    public class DIO_DefinitionValue : Integer32Value
    {
        public DIO_DefinitionValue(string textID) : base(textID)
        {
        }
    }

    public class StringValue : DataValue<string>
    {
        public StringValue(string textID) : base(textID)
        {
        }

        protected override string Format(string value)
        {
            return value ?? "";
        }

        protected override string Parse(string text)
        {
            return text;
        }
    }
}
