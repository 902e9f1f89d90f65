/*
 * Display state for the bead tool's results: the threshold and width figures as text, the length
 * unit key, and one BeadDetailsRegion for each region kind.
 */
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The bead tool's results: widths found and the good, narrow and wide regions.
    /// </summary>
    public class BeadDetails : ToolDetails
    {
        /// <summary>
        /// The width and threshold figures are strings, so formatting happens before they are set
        /// here.
        /// </summary>
        private string _ThresholdUsed;
        public string ThresholdUsed
        {
            get { return _ThresholdUsed; }
            set { Set(() => ThresholdUsed, ref _ThresholdUsed, value); }
        }

        private string _MinWidth;
        public string MinWidth
        {
            get { return _MinWidth; }
            set { Set(() => MinWidth, ref _MinWidth, value); }
        }

        private string _MaxWidth;
        public string MaxWidth
        {
            get { return _MaxWidth; }
            set { Set(() => MaxWidth, ref _MaxWidth, value); }
        }

        private string _AverageWidth;
        public string AverageWidth
        {
            get { return _AverageWidth; }
            set { Set(() => AverageWidth, ref _AverageWidth, value); }
        }

        /// <summary>
        /// This is the only unit key here, and it serves the width figures.
        /// </summary>
        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }

        /// <summary>
        /// Each region starts as an empty object, not null, so bindings to members such as
        /// Good.Count resolve before any result arrives. Assigning a new region raises a change
        /// notice for the whole property.
        /// </summary>
        private BeadDetailsRegion _Good = new BeadDetailsRegion();
        public BeadDetailsRegion Good
        {
            get { return _Good; }
            set { Set(() => Good, ref _Good, value); }
        }

        private BeadDetailsRegion _Narrow = new BeadDetailsRegion();
        public BeadDetailsRegion Narrow
        {
            get { return _Narrow; }
            set { Set(() => Narrow, ref _Narrow, value); }
        }

        private BeadDetailsRegion _Wide = new BeadDetailsRegion();
        public BeadDetailsRegion Wide
        {
            get { return _Wide; }
            set { Set(() => Wide, ref _Wide, value); }
        }
    }
}
