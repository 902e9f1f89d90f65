/*
 * Code-behind for the backup and restore window; the constructor just loads the XAML layout.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class BackupRestoreWindowView : Window
    {
        public BackupRestoreWindowView()
        {
            InitializeComponent();
        }
    }
}
