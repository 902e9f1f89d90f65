using System.Windows;

namespace BelveTor.SensorScreen.View
{
    /// <summary>
    /// The dialog that adds a tool to the inspection: the vision and analysis tools of the tool
    /// box, one button each (ToolSelectorViewModel).
    /// </summary>
    public partial class ToolSelectorView : Window
    {
        public ToolSelectorView()
        {
            InitializeComponent();
        }
    }
}
