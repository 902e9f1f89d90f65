/*
 * Code-behind for the command value exception window; it only loads its XAML.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class CommandValueExceptionView : Window
    {
        public CommandValueExceptionView()
        {
            InitializeComponent();
        }
    }
}
