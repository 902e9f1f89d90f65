/*
 * A WPF user control whose constructor only builds its content from the paired XAML markup.
 */
using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for IEFlexMapPagePrintView.xaml
    /// </summary>
    public partial class IEFlexMapPagePrintView : UserControl
    {
        public IEFlexMapPagePrintView()
        {
            // Creates the markup-defined elements; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
