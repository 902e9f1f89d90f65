using System.Collections.ObjectModel;
using BelveTor.Languages;
using BelveTor.Model.Common;
using BelveTor.Model.Values;
using BelveTor.ViewModel;

namespace BelveTor.Results.ViewModel
{
    /// <summary>
    /// The blemish tool's results: the edge length range and the blemish picked.
    /// </summary>
    public class BlemishDetails : ToolDetails
    {
        public BlemishDetails(TransformSettings settings)
        {
            transformSettings = settings;
        }

        private string _EdgeMin;
        public string EdgeMin
        {
            get { return _EdgeMin; }
            set { Set(() => EdgeMin, ref _EdgeMin, value); }
        }

        private string _EdgeMax;
        public string EdgeMax
        {
            get { return _EdgeMax; }
            set { Set(() => EdgeMax, ref _EdgeMax, value); }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { Set(() => IsExpanded, ref _IsExpanded, value); }
        }

        private int _PreviousSelectedItem = -1;
        public int PreviousSelectedItem
        {
            get { return _PreviousSelectedItem; }
            set { Set(() => PreviousSelectedItem, ref _PreviousSelectedItem, value); }
        }

        private int _SelectedBlemishEdge = -1;
        public int SelectedBlemishEdge
        {
            get { return _SelectedBlemishEdge; }
            set { PreviousSelectedItem = _SelectedBlemishEdge; Set(() => SelectedBlemishEdge, ref _SelectedBlemishEdge, value); }
        }
    
        private readonly ObservableCollection<BlemishEdge> _BlemishBlobs = new ObservableCollection<BlemishEdge>();
        public ObservableCollection<BlemishEdge> BlemishBlobs
        {
            get { return _BlemishBlobs; }
        }

        /// <summary>
        /// The blemish edges, the same rows as BlemishBlobs.
        /// </summary>
        public ObservableCollection<BlemishEdge> EdgeLengths
        {
            get { return _BlemishBlobs; }
        }

        /// <summary>
        /// Where edge index starts in the tool's annotation pixels, the edges lying one after
        /// another: the lengths of the edges before it added up.
        /// </summary>
        public int GetEdgeStartPoint(int index)
        {
            int start = 0;
            for (int i = 0; i < index; i++)
                start += _BlemishBlobs[i].LengthRaw;
            return start;
        }
    }
}
