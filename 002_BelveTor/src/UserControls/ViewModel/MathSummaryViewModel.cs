using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// The panel of a math tool's summary ("MathSummary" layout groups). It shows what the base
    /// layout view model offers, and adds nothing of its own.
    /// </summary>
    public class MathSummaryViewModel : LayoutDataViewModel
    {
        public MathSummaryViewModel(ToolViewModel toolVm, LayoutDataAggregate layoutDataAggregate)
            : base(toolVm, layoutDataAggregate)
        {
        }
    }
}
