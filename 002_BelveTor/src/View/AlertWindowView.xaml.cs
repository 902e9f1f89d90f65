/*
 * Code-behind for the alert window; its constructor only loads the window's XAML markup.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class AlertWindowView : Window
    {
        public AlertWindowView()
        {
            InitializeComponent();
        }
    }
}
