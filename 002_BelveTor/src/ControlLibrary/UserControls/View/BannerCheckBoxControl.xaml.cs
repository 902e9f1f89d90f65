/*
 * A CheckBox that shows its content as a tooltip only when there is too little width for it, and
 * paints its check mark black once loaded. When the current language was loaded from a file, a
 * right-click opens a translation editor for the bound parameter's text and saves the edited text.
 * It also provides two recursive visual-tree searches.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BelveTor.Languages;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerCheckBoxControl.xaml
    /// </summary>
    public partial class BannerCheckBoxControl : CheckBox
    {
        private ToolTip _ToolTip = new ToolTip();

        public BannerCheckBoxControl()
        {
            InitializeComponent();
            Loaded += BannerCheckBoxControl_Loaded;
            MouseEnter += BannerCheckBoxControl_MouseEnter;
            MouseLeave += BannerCheckBoxControl_MouseLeave;

            // Checked once at construction; a later change of language does not add or remove the
            // right-click handler.
            if (Translations.Instance.CurrentLanguage.LoadedFromFile)
            {
                this.MouseRightButtonDown += CheckBox_MouseRightButtonDown;
            }
        }

        private void BannerCheckBoxControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Leaves any existing tooltip alone; MouseLeave clears only _ToolTip, so the next
            // mouse entry measures again.
            if(ToolTip != null)
            {
                return;
            }

            // Measuring with infinite space puts the content's full natural width into
            // DesiredSize.
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double width = ActualWidth;
            double neededWidth = DesiredSize.Width;
            FrameworkElement parent = Parent as FrameworkElement;
            // Prefers the parent's width, which bounds what can be shown; for example, a parent
            // 120 wide and a needed width of 180 gives a tooltip.
            if(parent != null)
            {
                width = parent.ActualWidth;
            }
            if(width < neededWidth)
            {
                ToolTip = _ToolTip;
                _ToolTip.Content = Content;
            }
            else
            {
                ToolTip = null;
            }
        }

        private void BannerCheckBoxControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Removes only this control's own tooltip, never one assigned from outside.
            if(ToolTip == _ToolTip)
            {
                ToolTip = null;
            }
        }

        private void BannerCheckBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Tries two template part names in turn, and sets the fill only when the part found is
            // a Path.
            FrameworkElement checkButton = FindDescendantByName(sender as Visual, "optionMark");
            if(checkButton==null)
            {
                checkButton = FindDescendantByName(sender as Visual, "CheckMarkPath");
            }
            if (checkButton != null && checkButton is Path)
            {
                (checkButton as Path).Fill = Brushes.Black;
            }
        }

        public static FrameworkElement FindDescendantByName(Visual myVisual, string name)
        {

            // Depth-first and pre-order: each child is checked before its own descendants, the
            // first match is returned, and null means none was found.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                FrameworkElement result = child as FrameworkElement;
                if(result.Name == name)
                {
                    return result;
                }
                result = FindDescendantByName(child, name);
                if (result != null)
                    return result;
            }

            return null;
        }

        public static FrameworkElement FindDescendantByType(Visual myVisual, System.Type type)
        {

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                FrameworkElement result = child as FrameworkElement;
                // Exact type comparison, so instances of derived types do not match.
                if (result.GetType() == type)
                {
                    return result;
                }
                result = FindDescendantByType(child, type);
                if (result != null)
                    return result;
            }

            return null;
        }

        void CheckBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            BooleanValueViewModel vm = DataContext as BooleanValueViewModel;
            if (vm != null)
            {
                TextKey textKey = vm.Parameter.TextKey;
                // Parameters without a text key get no editor.
                if (textKey == TextKey.Unassigned) return;

                BelveTor.View.TranslationEditor translationEditor = new BelveTor.View.TranslationEditor();
                translationEditor.Owner = Application.Current.MainWindow;
                // The editor shows the default-language text and the current text, and pre-fills
                // the editable field with the current text.
                translationEditor.EnglishText.Text = Translations.Instance.DefaultLanguage[textKey];
                translationEditor.CurrentText.Text = Translations.Instance.CurrentLanguage[textKey];
                translationEditor.ExpectedText.Text = Translations.Instance.CurrentLanguage[textKey];
                // ShowDialog returns a nullable bool, so only an explicit true applies the edit.
                if(translationEditor.ShowDialog() == true)
                {
                    string newText = translationEditor.ExpectedText.Text;
                    // Updates the shown label at once, then saves the new text for the current
                    // language.
                    Content = newText;
                    Translations.Instance.CurrentLanguage.SaveToFile(textKey, newText);
                }
            }

        }
    }
}
