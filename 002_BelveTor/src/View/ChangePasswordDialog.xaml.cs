/*
 * Code-behind for the change-password dialog; it does nothing beyond loading its XAML.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class ChangePasswordDialog : Window
    {
        public ChangePasswordDialog()
        {
            InitializeComponent();
        }
    }
}
