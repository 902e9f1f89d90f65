using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for IECoilMapPrintView.xaml
    /// </summary>
    public partial class IECoilMapPrintView : UserControl
    {
        public IECoilMapPrintView()
        {
            InitializeComponent();
        }
    }
}
