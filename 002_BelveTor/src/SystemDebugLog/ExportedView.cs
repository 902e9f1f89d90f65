/*
 * A WPF user control whose only logic is building its layout from its paired XAML markup.
 */
using log4net;
using System.Windows;
using System.Windows.Controls;

namespace BelveTor.SystemDebugLog
{
    /// <summary>
    /// Interaction logic for ExportedView.xaml
    /// </summary>
    public partial class ExportedView : UserControl
    {
        public ExportedView()
        {
            // Elements named in the markup stay null until this call creates them.
            InitializeComponent();
        }
    }
}
