using BelveTor.Common;
using System.Windows;

namespace BelveTor.View
{
    /// <summary>
    /// Interaction logic for SystemExceptionView.xaml
    /// </summary>
    public partial class SystemExceptionView : Window
    {
        /// <summary>
        /// Loads the XAML layout; this code-behind adds no logic of its own.
        /// </summary>
        public SystemExceptionView()
        {
            InitializeComponent();
        }
    }
}
