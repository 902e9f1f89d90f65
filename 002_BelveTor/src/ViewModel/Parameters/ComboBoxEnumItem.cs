/*
 * Pairs one enumeration entry with the rule that applies to it. The identifiers are read through
 * from the entry, and the enabled state comes from the rule's mask.
 */
using BelveTor.Converters;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;
using BelveTor.Languages;

using System;

namespace BelveTor.ViewModel.Parameters
{
    public partial class ComboBoxEnumItem
    {
        public EnumerationEntry Entry { get; private set; }

        public EnumerationValue.EnumerationRule Rule { get; private set; }

        [Obsolete("This field is used in a number of places with hard-coded numbers.  For maintainability, consider using TextID instead.")]
        public int NumericID
        {
            get { return Entry.NumericID; }
        }

        [Obsolete("For consistency, consider using TextID instead.")]
        public string TextKeyName
        {
            get { return Entry.TextKeyName; }
        }

        public string TextID
        {
            get { return Entry.TextID; }
        }

        public bool Disabled
        {
            get
            {
                // Only the DISABLED bit of the rule mask is tested here; any other bits set in the
                // mask have no effect on this property.
                return Rule.Mask.HasFlag(EnumerationEntry.ENUM_BITS.DISABLED);
            }
        }

        public ComboBoxEnumItem(EnumerationEntry entry, EnumerationValue.EnumerationRule rule)
        {
            Entry = entry;
            Rule = rule;
        }
    }
}
