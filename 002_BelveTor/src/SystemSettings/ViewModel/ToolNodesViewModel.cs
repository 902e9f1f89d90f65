/*
 * Builds, for one tool, a NodeViewModel tree from the tool's results, created once in the
 * constructor from the map entry, sensor controller and given result value, and exposes it as
 * RootNode together with those inputs.
 */
using BelveTor.ViewModel;
using BelveTor.Model.Inspections;
using BelveTor.Services;
namespace BelveTor.SystemSettings.ViewModel
{
    public class ToolNodesViewModel : ViewModelBase
    {
        public Tool Tool { get; private set; }
        public NodeViewModel RootNode { get; private set; }
        public ISensorController SensorController { get; private set; }

        public MapEntryVM Entry { get; private set; }

        public ToolNodesViewModel(MapEntryVM entry, ISensorController controller, Tool tool, ResultValue resultValue)
        {
            SensorController = controller;
            Tool = tool;
            Entry = entry;
            _SelectedResultValue = resultValue;

            RootNode = NodeViewModel.CreateTree(entry, controller, tool.Results, resultValue);
        }

        private ResultValue _SelectedResultValue;
    }
}
