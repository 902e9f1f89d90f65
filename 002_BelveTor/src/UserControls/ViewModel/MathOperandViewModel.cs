using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// The panel of a math tool's operand ("MathOperand" layout groups). It shows what the base
    /// layout view model offers, and adds nothing of its own.
    /// </summary>
    public class MathOperandViewModel : LayoutDataViewModel
    {
        public MathOperandViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
        }
    }
}
