/*
 * Holds the match tool's results as bindable state. There are texts for the lowest and highest
 * match percentage, taught location and offset points, a flag for IsTransrotEnabled, the length
 * unit key, an expander state, the chosen row's index and a list of PercentageMatch rows. The
 * constructor stores the calibration settings in the inherited transformSettings field; no member
 * here reads them.
 */
using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The match tool's results: match percentage range, taught location and offset.
    /// </summary>
    public class MatchDetails : ToolDetails
    {
        public MatchDetails(TransformSettings settings)
        {
            transformSettings = settings;
        }

        /// <summary>
        /// Already formatted when set; PercentageMin and PercentageMax are not worked out from
        /// PercentageMatches here.
        /// </summary>
        private string _PercentageMin;
        public string PercentageMin
        {
            get { return _PercentageMin; }
            set { Set(() => PercentageMin, ref _PercentageMin, value); }
        }

        private string _PercentageMax;
        public string PercentageMax
        {
            get { return _PercentageMax; }
            set { Set(() => PercentageMax, ref _PercentageMax, value); }
        }

        private bool _IsTransrotEnabled;
        public bool IsTransrotEnabled
        {
            get { return _IsTransrotEnabled; }
            set { Set(() => IsTransrotEnabled, ref _IsTransrotEnabled, value); }
        }

        /// <summary>
        /// TeachLocation and LocationOffset are separate MatchLocation objects; the class does not
        /// compute the offset.
        /// </summary>
        private MatchLocation _TeachLocation;
        public MatchLocation TeachLocation
        {
            get { return _TeachLocation; }
            set { Set(() => TeachLocation, ref _TeachLocation, value); }
        }

        private MatchLocation _LocationOffset;
        public MatchLocation LocationOffset
        {
            get { return _LocationOffset; }
            set { Set(() => LocationOffset, ref _LocationOffset, value); }
        }

        private TextKey _GUI_UNIT_LENGTH;
        public TextKey GUI_UNIT_LENGTH
        {
            get { return _GUI_UNIT_LENGTH; }
            set { Set(() => GUI_UNIT_LENGTH, ref _GUI_UNIT_LENGTH, value); }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(() => IsExpanded, ref _IsExpanded, value); }
        }

        /// <summary>
        /// -1 means no row is chosen. Unlike BlobDetails, no previous index is tracked.
        /// </summary>
        private int _SelectedMatchItem = -1;
        public int SelectedMatchItem
        {
            get { return _SelectedMatchItem; }
            set { Set(() => SelectedMatchItem, ref _SelectedMatchItem, value); }
        }
    
        /// <summary>
        /// Readonly and created once, so views bound to it keep the same collection while fillers
        /// change its rows.
        /// </summary>
        private readonly ObservableCollection<PercentageMatch> _PercentageMatches = new ObservableCollection<PercentageMatch>();
        public ObservableCollection<PercentageMatch> PercentageMatches
        {
            get { return _PercentageMatches; }
        }
    }
}
