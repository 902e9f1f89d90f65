using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for BannerPrintView.xaml
    /// </summary>
    public partial class BannerPrintView : UserControl
    {
        public BannerPrintView()
        {
            InitializeComponent();
        }
    }
}
