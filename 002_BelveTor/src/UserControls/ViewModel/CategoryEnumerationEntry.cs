using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// One choice of a list whose choices are shown under categories: the entry, and the entry of
    /// another list that is its category.
    /// </summary>
    public class CategoryEnumerationEntry
    {
        public CategoryEnumerationEntry(ComboBoxEnumItem category, ComboBoxEnumItem entry)
        {
            Category = category;
            Entry = entry;
        }

        /// <summary>
        /// The choices are grouped by this, so entries of one category share the same instance.
        /// </summary>
        public ComboBoxEnumItem Category { get; private set; }

        public ComboBoxEnumItem Entry { get; private set; }

        /// <summary>
        /// The entry's text, as the list shows it.
        /// </summary>
        public override string ToString()
        {
            return Entry.ToString();
        }
    }
}
