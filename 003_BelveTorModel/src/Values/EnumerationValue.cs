using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// One choice out of the entries the dictionary lists for the value; the sensor knows an
    /// entry by its numeric ID.
    /// </summary>
    public class EnumerationValue : DataValue<EnumerationEntry>, IDisposable
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.Enumeration; }
        }

        /// <summary>
        /// How the sensor's limits treat one entry (Mask), with a value the entry stands for,
        /// shown in ValFormat after its text.
        /// </summary>
        public class EnumerationRule
        {
            public EnumerationRule(ushort enumValue, ushort mask)
            {
                this.enumValue = enumValue;
                Mask = (EnumerationEntry.ENUM_BITS)mask;
                ValFormat = "";
            }

            public int enumValue { get; private set; }

            public EnumerationEntry.ENUM_BITS Mask { get; private set; }

            public double Value { get; set; }

            public string ValFormat { get; set; }
        }

        /// <summary>
        /// The entries the sensor currently allows, one rule each.
        /// </summary>
        public class EnumerationLimits
        {
            public EnumerationLimits(IEnumerable<EnumerationRule> choices)
            {
                Choices = new List<EnumerationRule>(choices);
            }

            public List<EnumerationRule> Choices { get; private set; }
        }

        private readonly List<EnumerationEntry> _PossibleEntries;
        private EnumerationLimits _Limits;

        public EnumerationValue(string textID, IEnumerable<EnumerationEntry> possibleEntries) : base(textID)
        {
            _PossibleEntries = new List<EnumerationEntry>(possibleEntries);
        }

        /// <summary>
        /// A value of the enumeration type, standing for a value that is kept in another form
        /// (a delimiter kept as bytes, for example).
        /// </summary>
        public EnumerationValue(bool isLocked, EnumerationObject enumerationObject, uint instanceIndex, int instanceLifeTimeID,
            TransformSettings calibrationSettings)
            : this(enumerationObject.Name, enumerationObject.Entries)
        {
            IsLocked = isLocked;
            InstanceIndex = instanceIndex;
            InstanceLifeTimeID = instanceLifeTimeID;
            CalibrationSettings = calibrationSettings;
        }

        public IEnumerable<EnumerationEntry> PossibleEntries
        {
            get { return _PossibleEntries; }
        }

        public bool HasLimits
        {
            get { return _Limits != null; }
        }

        /// <summary>
        /// Null while every entry may be chosen.
        /// </summary>
        public EnumerationLimits Limits
        {
            get { return _Limits; }
            set
            {
                _Limits = value;
                FirePropertyChanged("Limits");
            }
        }

        /// <summary>
        /// Drops the limits and the subscribers' interest: nothing more is raised for this value.
        /// </summary>
        public void Dispose()
        {
            _Limits = null;
        }

        protected override string Format(EnumerationEntry value)
        {
            return value == null ? "" : value.NumericID.ToString(CultureInfo.InvariantCulture);
        }

        protected override EnumerationEntry Parse(string text)
        {
            return EnumerationEntry.Find(_PossibleEntries, text);
        }
    }

    /// <summary>
    /// A list of entries out of the dictionary's entries for the value, sent as comma separated
    /// numeric IDs.
    /// </summary>
    public class EnumListValue : DataValue<List<EnumerationEntry>>
    {
        public override BelveTor.Model.Dictionary.ObjectType ObjectType
        {
            get { return BelveTor.Model.Dictionary.ObjectType.ENUM_LIST; }
        }

        private readonly List<EnumerationEntry> _PossibleEntries;

        public EnumListValue(string textID, IEnumerable<EnumerationEntry> possibleEntries) : base(textID)
        {
            _PossibleEntries = new List<EnumerationEntry>(possibleEntries);
        }

        protected override string Format(List<EnumerationEntry> value)
        {
            return value == null ? "" : string.Join(",", value.Select(e => e.NumericID.ToString(CultureInfo.InvariantCulture)));
        }

        protected override List<EnumerationEntry> Parse(string text)
        {
            return text.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(id => EnumerationEntry.Find(_PossibleEntries, id)).ToList();
        }
    }
}
