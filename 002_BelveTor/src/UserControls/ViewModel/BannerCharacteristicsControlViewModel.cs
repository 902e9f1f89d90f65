/*
 * Builds the view models for a banner characteristics control from one layout data aggregate. It
 * makes a boolean toggle bound to the aggregate's "FillHoles" entry and, only when the aggregate
 * carries data values, a labelled slider bound to the first of them.
 */
using BelveTor.Languages;
using BelveTor.Model;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;
using BelveTor.Model.Layouts;


namespace BelveTor.UserControls.ViewModel
{
    public class BannerCharacteristicsControlViewModel : LayoutDataViewModel
    {
        private BooleanValueViewModel _fillHoles;
        private BannerSliderControlViewModel _largestHoleSize;

        public BooleanValueViewModel FillHoles { get { return _fillHoles; } }
        public BannerSliderControlViewModel LargestHoleSize { get { return _largestHoleSize; } }

        public BannerCharacteristicsControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : base(toolVM, layoutDataAggregate)
        {
            _fillHoles = new BooleanValueViewModel(layoutDataAggregate["FillHoles"]);

            // With no data values, LargestHoleSize stays null, so anything bound to it must
            // tolerate a null view model.
            if (layoutDataAggregate.DataValues.Count > 0)
            {
                _largestHoleSize = new BannerSliderControlViewModel(toolVM, layoutDataAggregate.DataValues[0]);
                _largestHoleSize.ShowLabel = true;
            }
        }

    }
}
