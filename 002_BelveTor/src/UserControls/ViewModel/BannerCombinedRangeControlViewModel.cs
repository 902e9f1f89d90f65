using System.Collections.Generic;
using System.Linq;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Layouts;
using BelveTor.ViewModel;
using BelveTor.ViewModel.Parameters;

namespace BelveTor.UserControls.ViewModel
{
    /// <summary>
    /// A test's range (a lower and an upper limit) with, when the layout gives one, the
    /// statistics of the value tested. The values are those of the node list, or else all of the
    /// aggregate's: a float or whole-number range becomes RangeViewModel, statistics
    /// StatisticsViewModel.
    /// </summary>
    public class BannerCombinedRangeControlViewModel : LayoutDataViewModel
    {
        private string _labelText;
        private bool _showStatistics;
        private bool _isSlidersVisible = true;

        public BannerCombinedRangeControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate)
            : this(toolVM, layoutDataAggregate, new List<string>())
        {
        }

        public BannerCombinedRangeControlViewModel(ToolViewModel toolVM, LayoutDataAggregate layoutDataAggregate, List<string> nodeList)
            : base(toolVM, layoutDataAggregate)
        {
            IEnumerable<LayoutDataAggregateValue> values = nodeList.Count == 0
                ? layoutDataAggregate.DataValues
                : nodeList.Select(id => layoutDataAggregate.DataValues.First(v => v.DataValue != null && v.DataValue.TextID == id));
            foreach (LayoutDataAggregateValue value in values.Where(v => v.DataValue != null))
            {
                switch (value.DataValue.ObjectType)
                {
                    case ObjectType.FLOAT_RANGE:
                        RangeViewModel = new FloatRangeValueViewModel(value.DataValue) { LanguageOverride = value.LayoutItem };
                        break;
                    case ObjectType.INTEGER32_RANGE:
                        RangeViewModel = new Integer32RangeValueViewModel(value.DataValue) { LanguageOverride = value.LayoutItem };
                        break;
                    case ObjectType.FloatStatisticsValue:
                        StatisticsViewModel = new FloatStatisticsValueViewModel(value.DataValue);
                        _showStatistics = true;
                        break;
                    case ObjectType.Integer32StatisticsValue:
                        StatisticsViewModel = new Integer32StatisticsValueViewModel(value.DataValue);
                        _showStatistics = true;
                        break;
                }
            }
        }

        /// <summary>The editor of the range: a FloatRangeValueViewModel or an Integer32RangeValueViewModel.</summary>
        public ToolParameterViewModel RangeViewModel { get; private set; }

        public ToolParameterViewModel StatisticsViewModel { get; private set; }

        /// <summary>The label its owner gives the range; without one the view shows the layout item's name.</summary>
        public string LabelText
        {
            get { return _labelText; }
            set { Set(() => LabelText, ref _labelText, value); }
        }

        public bool ShowStatistics
        {
            get { return _showStatistics; }
            set { Set(() => ShowStatistics, ref _showStatistics, value); }
        }

        public bool IsSlidersVisible
        {
            get { return _isSlidersVisible; }
            set { Set(() => IsSlidersVisible, ref _isSlidersVisible, value); }
        }
    }
}
