/*
 * Combo box that lets a right click open a translation editor for the selected item's text key,
 * but only when the active language was loaded from a file. Confirmed edits are saved to that
 * language file, and the bound enumeration view model is refreshed. The key comes from the
 * selected item's TextKeyName, whether the item is a ComboBoxEnumItem or an EnumerationEntry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using BelveTor.Languages;
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Dictionary;

namespace BelveTor.ControlLibrary.CustomControls
{
    public class BannerComboBox : ComboBox
    {        
        /// <summary>
        /// Registered with a default of false; this class only stores the value and never reads it.
        /// </summary>
        public static readonly DependencyProperty IsRestrictedProperty = DependencyProperty.Register("IsRestricted", typeof(bool),
                                                            typeof(BannerComboBox), new FrameworkPropertyMetadata(false));

        public bool IsRestricted
        {
            get { return (bool)GetValue(IsRestrictedProperty); }
            set { SetValue(IsRestrictedProperty, value); }
        }

        public BannerComboBox()
        {
            // The handler is attached once, at construction, so a later language change neither
            // adds nor removes it.
            if (Translations.Instance.CurrentLanguage.LoadedFromFile)
            {
                this.PreviewMouseRightButtonUp += new MouseButtonEventHandler(BannerComboBox_PreviewMouseRightButtonUp);
            }
        }

        void BannerComboBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            View.TranslationEditor editor = new View.TranslationEditor();
            editor.Owner = Application.Current.MainWindow;
            // Each cast yields null when nothing is selected or the item is of another type; if
            // both are null, textKey stays default and no dialog opens.
            ComboBoxEnumItem item = SelectedItem as BelveTor.ViewModel.Parameters.ComboBoxEnumItem;
            EnumerationEntry enumEntry = SelectedItem as BelveTor.Model.Dictionary.EnumerationEntry;
            TextKey textKey = default(TextKey);
            if(item != null)
            {
                // Parsing ignores case, but a name that matches no TextKey member makes Enum.Parse
                // throw.
                textKey = (TextKey)Enum.Parse(typeof(TextKey), item.TextKeyName, true);
            }
            else if (enumEntry != null)
            {
                textKey = (TextKey)Enum.Parse(typeof(TextKey), enumEntry.TextKeyName, true);
            }

            // default(TextKey) is the member with underlying value 0, so that key, like an empty
            // selection, never reaches the editor.
            if (textKey != default(TextKey))
            {
                editor.EnglishText.Text = Translations.Instance.DefaultLanguage[textKey];
                editor.CurrentText.Text = Translations.Instance.CurrentLanguage[textKey];
                // Expected text starts as the current translation, so confirming without edits
                // writes the same text back.
                editor.ExpectedText.Text = Translations.Instance.CurrentLanguage[textKey];
                // ShowDialog returns a nullable bool, and only an explicit true leads to a save.
                if (editor.ShowDialog() == true)
                {
                    string expectedText = editor.ExpectedText.Text;
                    
                    Translations.Instance.CurrentLanguage.SaveToFile(textKey, expectedText);
                    EnumerationValueViewModel vm = DataContext as EnumerationValueViewModel;
                    if (vm != null)
                    {
                        // Possible values are rebuilt first so that the ParameterValue
                        // notification reads labels that already carry the newly saved text.
                        vm.UpdatePossibleValues();
                        vm.NotifyPropertyChanged("ParameterValue");
                    }
                }
            }
        }
    }
}
