/*
 * Code-behind for BannerStrobeControl that only loads its XAML in the constructor.
 */
using System.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerStrobeControl.xaml
    /// </summary>
    public partial class BannerStrobeControl : UserControl
    {
        public BannerStrobeControl()
        {
            InitializeComponent();
        }
    }
}
