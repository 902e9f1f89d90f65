/*
 * Code-behind for the banner login window; the constructor only loads its XAML markup.
 */
using System.Windows;

namespace BelveTor.View
{
    public partial class BannerLoginWindow : Window
    {
        public BannerLoginWindow()
        {
            InitializeComponent();
        }
    }
}
