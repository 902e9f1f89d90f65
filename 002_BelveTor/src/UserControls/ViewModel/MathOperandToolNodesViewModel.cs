/*
 * Builds the operand tree a view shows for one tool, using only the node reference's possible
 * values whose ToolId matches the tool's InstanceLifeTimeID. After
 * MathOperandNodeViewModel.CreateTree builds the tree, the root is moved down past levels that
 * have a single child.
 */
using System.Linq;
using BelveTor.Languages;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Inspections;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
namespace BelveTor.UserControls.ViewModel
{
    public class MathOperandToolNodesViewModel : ViewModelBase
    {
        public Tool Tool { get; private set; }
        public NodeReferenceValueViewModel NodeDataValue { get; private set; }
        public MathOperandNodeViewModel RootNode { get; private set; }
        public SensorContext SensorContext { get; private set; }
        public MathOperandToolNodesViewModel(SensorContext sensorContext ,Tool tool, NodeReferenceValueViewModel nodeDataValue)
        {
            SensorContext = sensorContext;
            Tool = tool;
            NodeDataValue = nodeDataValue;
            // Filtering before CreateTree keeps other tools' values out of the tree.
            var data = nodeDataValue.PossibleValues.Where(n => n.ToolId== tool.InstanceLifeTimeID).ToArray();
            RootNode = MathOperandNodeViewModel.CreateTree(sensorContext, data, nodeDataValue);
            // Skips single-child levels, e.g. root→A→{B,C} leaves A as RootNode; a node with zero
            // children also ends the loop.
            while (RootNode.Count == 1)
            {
                RootNode = RootNode[0];
            }
        }
    }
}
