using System.Globalization;
using BelveTor.Languages;
using BelveTor.Properties;

namespace BelveTor.ViewModel
{
    /// <summary>
    /// The user's choices kept between runs: the language of the program.
    /// </summary>
    public class UserPreferencesViewModel : ViewModelBase
    {
        /// <summary>
        /// The language in use; choosing one switches the texts to it and keeps it for the next
        /// start.
        /// </summary>
        public CultureInfo SelectedLanguage
        {
            get { return CultureInfo.GetCultureInfo(Translations.Instance.Name); }
            set
            {
                Translations.Instance.Name = value.Name;
                Settings.Default.SelectedLanguage = value.Name;
                Settings.Default.Save();
                NotifyPropertyChanged();
            }
        }
    }
}
