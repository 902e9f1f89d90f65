using BelveTor.Model.Values;

namespace BelveTor.ViewModel.Parameters
{
    /// <summary>
    /// A reference to another node of the sensor's tree, shown by its summary.
    /// </summary>
    public class NodeReferenceValueViewModel : ToolParameterViewModel
    {
        public NodeReferenceValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }
    }

    /// <summary>
    /// A histogram a tool reports, shown by its summary.
    /// </summary>
    public class HistogramValueViewModel : ToolParameterViewModel
    {
        public HistogramValueViewModel(DataValue parameter)
            : base(parameter)
        {
        }
    }

    /// <summary>
    /// A bead tool's path: it is edited on the image (ROIBeadProxy); the tree shows its summary.
    /// </summary>
    public class BeadRoiViewModel : ToolParameterViewModel
    {
        public BeadRoiViewModel(BeadROIValue parameter)
            : base(parameter)
        {
        }
    }
}
