/*
 * Holds the blob tool's results as bindable properties for a results view. These are summary texts
 * for count, total area and threshold, text keys for the area and length units, flags for
 * statistics and the bounding box, expander states, and two lists of AreaBlob rows. The class
 * computes nothing: code outside writes the texts and rows, and the view reads them. Selection
 * keeps a one-step history, because each write of SelectedBlob first copies the old index into
 * PreviousSelectedItem.
 */
using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The blob tool's results: count, total area, threshold and the blob picked.
    /// </summary>
    public class BlobDetails : ToolDetails
    {
        /// <summary>
        /// The calibration settings go into the inherited transformSettings field; no member of
        /// this class reads them back.
        /// </summary>
        public BlobDetails(TransformSettings settings)
        {
            transformSettings = settings;
        }

        private string _Count;
        public string Count
        {
            get { return _Count; }
            set { Set(() => Count, ref _Count, value); }
        }

        private string _TotalArea;
        public string TotalArea
        {
            get { return _TotalArea; }
            set { Set(() => TotalArea, ref _TotalArea, value); }
        }

        private string _ThresholdLevel;
        public string ThresholdLevel
        {
            get { return _ThresholdLevel; }
            set { Set(() => ThresholdLevel, ref _ThresholdLevel, value); }
        }

        /// <summary>
        /// Unit key for the area text, kept apart from GUI_UNIT_LENGTH so area and length can show
        /// different units.
        /// </summary>
        private TextKey _GUI_UNIT_AREA;
        public TextKey GUI_UNIT_AREA
        {
            get { return _GUI_UNIT_AREA; }
            set { Set(() => GUI_UNIT_AREA, ref _GUI_UNIT_AREA, value); }
        }

        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }

        /// <summary>
        /// Flag beside IsStatisticExpanded; the class does not tie the two together.
        /// </summary>
        private bool _HasStatistics;
        public bool HasStatistics
        {
            get { return _HasStatistics; }
            set { Set(() => HasStatistics, ref _HasStatistics, value); }
        }

        private bool _ShowBoundingBox;
        public bool ShowBoundingBox
        {
            get { return _ShowBoundingBox; }
            set { Set(() => ShowBoundingBox, ref _ShowBoundingBox, value); }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(() => IsExpanded, ref _IsExpanded, value); }
        }

        private bool _IsStatisticExpanded;
        public bool IsStatisticExpanded
        {
            get { return _IsStatisticExpanded; }
            set { Set(() => IsStatisticExpanded, ref _IsStatisticExpanded, value); }
        }

        /// <summary>
        /// Starts at -1, meaning there was no earlier selection. Besides its own public setter,
        /// only the SelectedBlob setter writes it.
        /// </summary>
        private int _PreviousSelectedItem = -1;
        public int PreviousSelectedItem
        {
            get { return _PreviousSelectedItem; }
            set { Set(() => PreviousSelectedItem, ref _PreviousSelectedItem, value); }
        }

        /// <summary>
        /// Index of the chosen blob row; -1 means no row is chosen.
        /// </summary>
        private int _SelectedBlob = -1;
        public int SelectedBlob
        {
            get { return _SelectedBlob; }
            // The old index is copied before Set, whether or not the value changes. For example, 2
            // then 5 leaves PreviousSelectedItem at 2, and setting 5 again makes it 5.
            set { PreviousSelectedItem = _SelectedBlob; Set(() => SelectedBlob, ref _SelectedBlob, value); }
        }
    
        /// <summary>
        /// Readonly and created once, so views bound to it keep the same collection; fillers change
        /// its items, never the list itself.
        /// </summary>
        private readonly ObservableCollection<AreaBlob> _AreaBlobs = new ObservableCollection<AreaBlob>();
        public ObservableCollection<AreaBlob> AreaBlobs
        {
            get { return _AreaBlobs; }
        }

        /// <summary>
        /// A second list of the same AreaBlob row type, filled separately from AreaBlobs and also
        /// never replaced.
        /// </summary>
        private readonly ObservableCollection<AreaBlob> _RangeBlobs = new ObservableCollection<AreaBlob>();
        public ObservableCollection<AreaBlob> RangeBlobs
        {
            get { return _RangeBlobs; }
        }
    }
}
