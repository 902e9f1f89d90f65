using System.Windows;

namespace BelveTor.View
{
    /// <summary>
    /// Interaction logic for PasswordPromptDialog.xaml
    /// </summary>
    public partial class PasswordPromptDialog : Window
    {
        /// <summary>
        /// Loads the XAML-defined layout; this code-behind adds no logic.
        /// </summary>
        public PasswordPromptDialog()
        {
            InitializeComponent();
        }
    }
}
