using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// An oval region of interest: it is held and dragged like the rectangular one (its bounding
    /// box), and drawn as an ellipse.
    /// </summary>
    public class Banner2DRoiViewModel : ROIViewModel
    {
        public Banner2DRoiViewModel(ROI2DValue roiValue, ToolViewModel toolVM)
            : base(roiValue, toolVM)
        {
        }
    }
}
