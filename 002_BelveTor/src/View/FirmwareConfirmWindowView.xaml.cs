/*
 * Code-behind for the firmware confirmation window, which only loads its XAML.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class FirmwareConfirmWindowView : Window
    {
        public FirmwareConfirmWindowView()
        {
            InitializeComponent();
        }
    }
}
