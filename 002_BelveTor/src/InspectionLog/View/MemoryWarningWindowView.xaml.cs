/*
 * Code-behind for a WPF window that only builds its XAML-defined content.
 */
using System.Windows;

namespace BelveTor.InspectionLog.View
{
    public partial class MemoryWarningWindowView : Window
    {
        public MemoryWarningWindowView()
        {
            InitializeComponent();
        }
    }
}
