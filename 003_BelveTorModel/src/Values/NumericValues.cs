/*
 * Gives the model's plain value types: a boolean, four integer sizes, a sensor time stamp and a
 * text. Each converts between its value and invariant-culture text; the integers take their
 * parsing, formatting and limit checks from NumericValue, with limits that start at the full range
 * of each type.
 */
using System;
using System.Globalization;

namespace BelveTor.Model.Values
{
    public class BooleanValue : DataValue<bool>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Boolean; }
        }

        public BooleanValue(string textID) : base(textID)
        {
        }

        protected override string Format(bool value)
        {
            return value ? "1" : "0";
        }

        protected override bool Parse(string text)
        {
            // Surrounding whitespace is ignored and "1" or "true" in any case means true; anything
            // else, including "", "yes" or "2", gives false. Format writes "1" or "0", which
            // parses back unchanged.
            return text.Trim() == "1" || string.Equals(text.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Integer16Value : NumericValue<short>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Integer16; }
        }

        /// <summary>
        /// The starting limits span the whole of short, so WithinLimits accepts any short until
        /// Limits is replaced.
        /// </summary>
        public Integer16Value(string textID) : base(textID, short.MinValue, short.MaxValue)
        {
        }
    }

    public class Integer32Value : NumericValue<int>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Integer32; }
        }

        public Integer32Value(string textID) : base(textID, int.MinValue, int.MaxValue)
        {
        }
    }

    public class Uint16Value : NumericValue<ushort>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Uint16; }
        }

        public Uint16Value(string textID) : base(textID, ushort.MinValue, ushort.MaxValue)
        {
        }
    }

    public class Uint32Value : NumericValue<uint>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Uint32; }
        }

        public Uint32Value(string textID) : base(textID, uint.MinValue, uint.MaxValue)
        {
        }

        /// <summary>
        /// The value as hexadecimal, for checksums: 0x followed by at least four digits.
        /// </summary>
        public string FormattedValue
        {
            // X4 pads with zeros to four upper-case hex digits and uses more when needed: 255
            // gives "0x00FF", 74565 gives "0x12345".
            get { return string.Format("0x{0:X4}", ActualValue); }
        }
    }

    /// <summary>
    /// A time on the sensor, as "ticks/ticks per second" since it booted (a bare number counts
    /// seconds).
    /// </summary>
    public class TimeStampValue : DataValue<TimeStampEntry>
    {
        public TimeStampValue(string textID) : base(textID)
        {
        }

        protected override string Format(TimeStampEntry value)
        {
            // Both parts are always written, so a bare "42" read in comes back out as "42/1".
            return value == null ? "" : value.Ticks.ToString(CultureInfo.InvariantCulture) + "/" + value.TicksPerSecond.ToString(CultureInfo.InvariantCulture);
        }

        protected override TimeStampEntry Parse(string text)
        {
            string[] parts = text.Split('/');
            // With no "/" part the rate is 1, so "42" is 42 ticks of one second; "90/1000" is 90
            // ticks at 1000 per second. The constructor takes the rate before the tick count, the
            // reverse of the text.
            uint ticksPerSecond = parts.Length > 1 ? uint.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
            return new TimeStampEntry(ticksPerSecond, ulong.Parse(parts[0], CultureInfo.InvariantCulture), 0, 0);
        }
    }

    public class StringValue : DataValue<string>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.String; }
        }

        public StringValue(string textID) : base(textID)
        {
        }

        /// <summary>
        /// How long the text may be.
        /// </summary>
        public class StringLimits
        {
            public StringLimits(uint maxCharacterCount)
            {
                MaxCharacterCount = maxCharacterCount;
            }

            public uint MaxCharacterCount { get; private set; }
        }

        private StringLimits _Limits;

        public bool HasLimits
        {
            get { return _Limits != null; }
        }

        /// <summary>
        /// Null while the text may be of any length.
        /// </summary>
        public StringLimits Limits
        {
            get { return _Limits; }
            set
            {
                _Limits = value;
                // The change notice goes out on every set, even when the same limits are set
                // again.
                FirePropertyChanged("Limits");
            }
        }

        /// <summary>
        /// What a text names, which decides the rules it must follow.
        /// </summary>
        public enum StringType
        {
            InspectionName,
            SensorName,
            iVuSensorName
        }

        protected override string Format(string value)
        {
            // Null goes out as "", and Parse returns the text unchanged, so a null value reads
            // back as the empty string.
            return value ?? "";
        }

        protected override string Parse(string text)
        {
            return text;
        }
    }
}
