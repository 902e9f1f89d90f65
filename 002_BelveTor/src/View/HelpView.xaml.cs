using System.Windows;

namespace BelveTor.View
{
    /// <summary>
    /// The help screen; it shows its HelpViewModel.
    /// </summary>
    public partial class HelpView : Window
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
