using BelveTor.Model.Values;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// A tool's masks: they are drawn and edited on the image (the tool's ROI proxies); the tree
    /// shows their summary.
    /// </summary>
    public class BannerMasksControlViewModel : ToolParameterViewModel
    {
        public BannerMasksControlViewModel(ROI2DListValue masks, ToolViewModel toolVM)
            : base(masks)
        {
            ToolVM = toolVM;
        }

        public ToolViewModel ToolVM { get; private set; }
    }
}
