/*
 * Code-behind of a user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace BelveTor.SystemSettings.View
{
    /// <summary>
    /// Interaction logic for IESensorInfoFixedMapPrintView.xaml
    /// </summary>
    public partial class IESensorInfoFixedMapPrintView : UserControl
    {
        public IESensorInfoFixedMapPrintView()
        {
            InitializeComponent();
        }
    }
}
