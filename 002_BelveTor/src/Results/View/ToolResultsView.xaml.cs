using System.Windows.Controls;

namespace BelveTor.Results.View
{
    /// <summary>
    /// The results of the inspection and of each of its tools in the last captured frame, with
    /// the details of the selected one (ToolResultsViewModel).
    /// </summary>
    public partial class ToolResultsView : UserControl
    {
        public ToolResultsView()
        {
            InitializeComponent();
        }
    }
}
