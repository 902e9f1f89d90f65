using System.Windows;

namespace BelveTor.View
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1
    {
        /// <summary>
        /// Builds the control from its XAML; no code-behind logic.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
