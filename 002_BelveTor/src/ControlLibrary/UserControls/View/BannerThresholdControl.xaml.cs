/*
 * Code-behind for BannerThresholdControl that only loads its XAML in the constructor.
 */
using System.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerThresholdControl.xaml
    /// </summary>
    public partial class BannerThresholdControl : UserControl
    {
        public BannerThresholdControl()
        {
            InitializeComponent();
        }
    }
}
