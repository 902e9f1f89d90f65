/*
 * Holds the edge tool's results, built on PolarityDetails' shared counts, flags and expander
 * states. It adds a text key, the chosen edge's index and three EdgeResult lists for all, bright
 * and dark edges. The constructor stores the calibration settings in the inherited field, and the
 * lists are created once so only their items change.
 */
using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The edge tool's results: bright and dark edge counts and the edge picked.
    /// </summary>
    public class EdgeDetails : PolarityDetails
    {
        public EdgeDetails(TransformSettings settings)
        {
            transformSettings = settings;
        }

        private TextKey _TextKey;
        public TextKey TextKey
        {
            get { return _TextKey; }
            set { Set(() => TextKey, ref _TextKey, value); }
        }

        /// <summary>
        /// -1 means no edge is chosen. Unlike the blob selection, no previous index is kept.
        /// </summary>
        private int _SelectedEdge = -1;
        public int SelectedEdge
        {
            get { return _SelectedEdge; }
            set { Set(() => SelectedEdge, ref _SelectedEdge, value); }
        }
    
        /// <summary>
        /// Readonly, so bindings to all, bright and dark edges always point to the same three
        /// collections.
        /// </summary>
        private readonly ObservableCollection<EdgeResult> _TotalEdgeResults = new ObservableCollection<EdgeResult>();
        public ObservableCollection<EdgeResult> TotalEdgeResults
        {
            get { return _TotalEdgeResults; }
        }

        private readonly ObservableCollection<EdgeResult> _BrightEdgeResults = new ObservableCollection<EdgeResult>();
        public ObservableCollection<EdgeResult> BrightEdgeResults
        {
            get { return _BrightEdgeResults; }
        }

        private readonly ObservableCollection<EdgeResult> _DarkEdgeResults = new ObservableCollection<EdgeResult>();
        public ObservableCollection<EdgeResult> DarkEdgeResults
        {
            get { return _DarkEdgeResults; }
        }
    }
}
