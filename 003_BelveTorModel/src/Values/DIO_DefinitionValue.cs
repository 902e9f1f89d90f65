/*
 * Models one discrete I/O pin definition as a five-field struct that Format and Parse turn to and
 * from comma-separated text. Parse fills short text with zeros up to five fields and drops any
 * past the fifth, while Format always writes all five in invariant culture. The struct compares by
 * that same text, so equality and hashing agree. A Rules object, created in the constructor, holds
 * the ranges that WithinLimits checks.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// The definition of one discrete I/O pin: its meaning (input, output, ...), active level,
    /// latching, output delay and pulse duration, sent as
    /// "meaning,activeLevel,latched,outputDelay,pulseDuration" (missing trailing fields are 0).
    /// </summary>
    public class DIO_DefinitionValue : DataValue<DIO_DefinitionValue.DioDefinition>
    {
        public struct DioDefinition
        {
            public ushort Meaning { get; set; }

            public ushort ActiveLevelType { get; set; }

            public ushort LatchedType { get; set; }

            public uint OutputDelay { get; set; }

            public uint PulseDuration { get; set; }

            public static bool operator ==(DioDefinition a, DioDefinition b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(DioDefinition a, DioDefinition b)
            {
                return !a.Equals(b);
            }

            public override bool Equals(object obj)
            {
                // Equality compares the formatted text, so two definitions are equal exactly when
                // all five fields match.
                return obj is DioDefinition && ((DioDefinition)obj).ToString() == ToString();
            }

            public override int GetHashCode()
            {
                // Hashes the same text that Equals compares, so equal definitions always give
                // equal hash codes.
                return ToString().GetHashCode();
            }

            public override string ToString()
            {
                // The three ushort fields are widened to uint so that all five format alike:
                // Meaning 2, ActiveLevelType 1 and the rest 0 give "2,1,0,0,0".
                return string.Join(",", new uint[] { Meaning, ActiveLevelType, LatchedType, OutputDelay, PulseDuration }
                    .Select(v => v.ToString(CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// What the pin allows: a rule for each meaning, active level and latch type, and the
        /// ranges of the output delay and pulse duration.
        /// </summary>
        public class Rules
        {
            public List<EnumerationValue.EnumerationRule> Meaning { get; set; } = new List<EnumerationValue.EnumerationRule>();

            public List<EnumerationValue.EnumerationRule> ActiveLevelType { get; set; } = new List<EnumerationValue.EnumerationRule>();

            public List<EnumerationValue.EnumerationRule> LatchedType { get; set; } = new List<EnumerationValue.EnumerationRule>();

            public uint MinOutputDelay { get; set; }

            public uint MaxOutputDelay { get; set; } = uint.MaxValue;

            public uint MinOutputPulseDuration { get; set; }

            public uint MaxOutputPulseDuration { get; set; } = uint.MaxValue;
        }

        public DIO_DefinitionValue(string textID) : base(textID)
        {
            // The new Rules span every uint for delay and pulse duration, so WithinLimits accepts
            // any definition until narrower limits are set.
            Limits = new Rules();
        }

        public Rules Limits { get; set; }

        /// <summary>
        /// Checks only the output delay and the pulse duration, both ends inclusive; the
        /// enumeration rules for the three ushort fields are not consulted here.
        /// </summary>
        public bool WithinLimits(DioDefinition value)
        {
            return value.OutputDelay >= Limits.MinOutputDelay && value.OutputDelay <= Limits.MaxOutputDelay
                && value.PulseDuration >= Limits.MinOutputPulseDuration && value.PulseDuration <= Limits.MaxOutputPulseDuration;
        }

        protected override string Format(DioDefinition value)
        {
            return value.ToString();
        }

        protected override DioDefinition Parse(string text)
        {
            // Appends five zeros and keeps the first five fields, so "3,1" becomes 3,1,0,0,0 and
            // "1,2,3,4,5,6" loses its 6; a blank, negative or non-numeric field makes uint.Parse
            // throw.
            uint[] v = text.Split(',').Select(f => uint.Parse(f.Trim(), CultureInfo.InvariantCulture))
                .Concat(Enumerable.Repeat(0u, 5)).Take(5).ToArray();
            return new DioDefinition
            {
                Meaning = (ushort)v[0], ActiveLevelType = (ushort)v[1], LatchedType = (ushort)v[2], OutputDelay = v[3], PulseDuration = v[4],
            };
        }
    }
}
