using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// The system settings page: a tab for each screen of its SystemSettingsViewModel, in the
    /// order of GlobalEnums.SystemSettingsPageID.
    /// </summary>
    public partial class SystemSettingsView : UserControl
    {
        public SystemSettingsView()
        {
            InitializeComponent();
        }
    }
}
