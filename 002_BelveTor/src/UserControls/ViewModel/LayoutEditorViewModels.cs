using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    // The layout editors that LayoutDataAggregateViewModel.GetViewModel picks by view type and
    // that need nothing beyond the layout node: its values are shown through the base class.

    /// <summary>
    /// A match tool's pattern panel.
    /// </summary>
    public class BannerPatternControlViewModel : LayoutDataViewModel
    {
        public BannerPatternControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// The camera's trigger panel.
    /// </summary>
    public class BannerTriggerControlViewModel : LayoutDataViewModel
    {
        public BannerTriggerControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// A tool's image filter panel.
    /// </summary>
    public class BannerFilterTypeViewModel : LayoutDataViewModel
    {
        public BannerFilterTypeViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// An edge tool's threshold panel.
    /// </summary>
    public class BannerEdgeThresholdControlViewModel : LayoutDataViewModel
    {
        public BannerEdgeThresholdControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// A tool's graph panel.
    /// </summary>
    public class BannerGraphControlViewModel : LayoutDataViewModel
    {
        public BannerGraphControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// A tool's debug commands panel.
    /// </summary>
    public class BannerDebugControlViewModel : LayoutDataViewModel
    {
        public BannerDebugControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// The camera's auto exposure panel.
    /// </summary>
    public class BannerAutoExposureControlViewModel : LayoutDataViewModel
    {
        public BannerAutoExposureControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// A measure tool's operand panel, where the sensor takes measure operand values (see BannerMeasureOperandControlViewModel_2 for references).
    /// </summary>
    public class BannerMeasureOperandControlViewModel : LayoutDataViewModel
    {
        public BannerMeasureOperandControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// A logic tool's summary panel.
    /// </summary>
    public class LogicSummaryViewModel : LayoutDataViewModel
    {
        public LogicSummaryViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
        }
    }

    /// <summary>
    /// A slider whose range is divided into bins (a histogram's).
    /// </summary>
    public class BannerSliderWithBinsViewModel : LayoutDataViewModel
    {
        /// <param name="showBins">Whether the bins are drawn under the slider.</param>
        public BannerSliderWithBinsViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate, bool showBins)
            : base(toolVM, layoutDataAggregate)
        {
            ShowBins = showBins;
        }

        public bool ShowBins { get; private set; }
    }
}
