using System.Windows.Controls;

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    /// The inspection's tools in their order, with the commands that add, copy, move (by dragging)
    /// and remove them (ToolAreaViewModel).
    /// </summary>
    public partial class ToolAreaView : UserControl
    {
        public ToolAreaView()
        {
            InitializeComponent();
        }
    }
}
