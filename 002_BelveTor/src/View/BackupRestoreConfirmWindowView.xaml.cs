/*
 * Code-behind for the backup and restore confirmation window; it only loads its XAML.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class BackupRestoreConfirmWindowView : Window
    {
        public BackupRestoreConfirmWindowView()
        {
            InitializeComponent();
        }
    }
}
