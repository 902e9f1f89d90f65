/*
 * Code-behind for BannerTriggerControl that only loads its XAML in the constructor.
 */
using System.Windows.Controls;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerTriggerControl.xaml
    /// </summary>
    public partial class BannerTriggerControl : UserControl
    {
        public BannerTriggerControl()
        {
            InitializeComponent();
        }
    }
}
